/*
 * Lets the local player pick up fish that are still swimming, and sets up all of the mod's config
 * and Harmony patches. Awake binds the settings, looks up the game's pickup and out-of-water
 * methods by reflection, and only then applies the patches. Fish in water are picked up through
 * the patched Interact when the game hovers them, and through a manual aimed search in Update when
 * nothing is hovered. Enabled also gates the tweak patches and the lure assist runner.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace FishingEnhanced
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also the Harmony ID, so UnpatchAll(ModGuid) removes only these patches.
        /// </summary>
        public const string ModGuid = "com.veldazo.valheim.fishingenhanced";
        public const string ModName = "Fishing Enhanced";
        public const string ModVersion = "1.0.1";

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<float> PickupRange;
        internal static ConfigEntry<float> AimTolerance;

        /// <summary>
        /// Left null if the lookup fails; IsInWater and TryPickup then return false, which turns
        /// off every in-water path, lure assist included.
        /// </summary>
        private static MethodInfo _pickupMethod;
        private static MethodInfo _isOutOfWaterMethod;

        internal static Plugin Instance;
        private Harmony _harmony;

        private void Awake()
        {
            Enabled = Config.Bind("1 - General", "Enabled", true,
                "Allow picking up fish with the Use key while they are swimming in water.");
            PickupRange = Config.Bind("1 - General", "PickupRange", 2.5f,
                new ConfigDescription("Max distance (m) for the fallback in-water pickup.",
                    new AcceptableValueRange<float>(1f, 6f)));
            AimTolerance = Config.Bind("1 - General", "AimTolerance", 0.5f,
                new ConfigDescription("How directly you must face the fish for the fallback pickup (1 = dead center, 0 = 90° cone).",
                    new AcceptableValueRange<float>(0f, 1f)));

            // Only matches an overload taking exactly one Humanoid.
            _pickupMethod = AccessTools.Method(typeof(Fish), "Pickup", new[] { typeof(Humanoid) });
            _isOutOfWaterMethod = AccessTools.Method(typeof(Fish), "IsOutOfWater");
            if (_pickupMethod == null) Logger.LogError("Fish.Pickup(Humanoid) not found - game update may have changed it.");
            if (_isOutOfWaterMethod == null) Logger.LogError("Fish.IsOutOfWater() not found - game update may have changed it.");

            // Every config entry is bound before PatchAll, because the patch methods read .Value
            // on these static entries and would throw if a patched method ran first.
            Instance = this;
            WeaponCatch.BindConfig(Config);
            FishingTweaks.BindConfig(Config);
            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll();
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(ModGuid);
        }

        internal static bool IsInWater(Fish fish)
        {
            // A missing IsOutOfWater method makes every fish count as out of water.
            if (fish == null || _isOutOfWaterMethod == null) return false;
            return !(bool)_isOutOfWaterMethod.Invoke(fish, null);
        }

        internal static bool TryPickup(Fish fish, Humanoid character)
        {
            if (fish == null || character == null || _pickupMethod == null) return false;
            object result = _pickupMethod.Invoke(fish, new object[] { character });
            // Invoke returns null for a void Pickup, so any non-bool result counts as a successful
            // pickup.
            return result is bool b ? b : true;
        }

        private void Update()
        {
            if (!Enabled.Value) return;

            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead()) return;

            if (!ZInput.GetButtonDown("Use") && !ZInput.GetButtonDown("JoyUse")) return;

            // Defer to vanilla interaction when something is hovered.
            if (player.GetHoverObject() != null) return;

            // Don't grab a fish while a UI panel is open.
            if (InventoryGui.IsVisible() || Menu.IsVisible() || Minimap.IsOpen() || Console.IsVisible()
                || TextInput.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus()))
                return;

            Transform cam = GameCamera.instance != null ? GameCamera.instance.transform : null;
            if (cam == null) return;

            // Distance is measured from a point one unit above the player's feet, but direction is
            // measured from the camera.
            Vector3 eye = player.transform.position + Vector3.up;
            Fish best = null;
            float bestScore = float.MaxValue;

            foreach (Fish fish in Object.FindObjectsByType<Fish>(FindObjectsSortMode.None))
            {
                if (!IsInWater(fish)) continue;

                Vector3 fishPos = fish.transform.position;
                float dist = Vector3.Distance(eye, fishPos);
                if (dist > PickupRange.Value) continue;

                Vector3 toFish = (fishPos - cam.position).normalized;
                float dot = Vector3.Dot(cam.forward, toFish);
                // With the default 0.5, the fish must lie within about 60° of the camera's forward
                // direction.
                if (dot < AimTolerance.Value) continue;

                // Since dot is at most 1, distance usually decides. For example, a fish at 2 m
                // with dot 0.9 scores 1.1 and loses to one at 1.5 m with dot 0.55, which scores
                // 0.95.
                float score = dist - dot;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = fish;
                }
            }

            if (best != null) TryPickup(best, player);
        }

    }

    // Primary path: patch the fish's own Interact, which fires for vanilla's hover detection.
    [HarmonyPatch(typeof(Fish), "Interact")]
    internal static class Fish_Interact_Patch
    {
        static bool Prefix(Fish __instance, Humanoid __0, bool __1, ref bool __result)
        {
            // A true second argument, or an out-of-water fish, falls through to the vanilla
            // Interact.
            if (!Plugin.Enabled.Value || __1) return true;
            if (!Plugin.IsInWater(__instance)) return true;

            __result = Plugin.TryPickup(__instance, __0);
            // Returning false skips the vanilla Interact, so the pickup result becomes the
            // interaction result.
            return false;
        }
    }

    // Show the pickup prompt in the hover text for fish in water.
    [HarmonyPatch(typeof(Fish), "GetHoverText")]
    internal static class Fish_GetHoverText_Patch
    {
        static void Postfix(Fish __instance, ref string __result)
        {
            if (!Plugin.Enabled.Value) return;
            if (!Plugin.IsInWater(__instance)) return;

            // Replaces the whole vanilla hover text. Localize resolves the $ tokens into the bound
            // key and the pickup label.
            __result = Localization.instance.Localize(
                $"{__instance.GetHoverName()}\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup");
        }
    }
}
