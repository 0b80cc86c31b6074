using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace FishingEnhanced
{
    // Catch a fish that swims in water by hitting it with an arrow or a thrown spear, as the Use
    // key catches one within reach.
    internal static class WeaponCatch
    {
        internal static ConfigEntry<bool> Enabled;

        internal static void BindConfig(ConfigFile config)
        {
            Enabled = config.Bind("2 - Weapon Catch", "Enabled", true,
                "Catch a fish swimming in water when your arrow or thrown spear hits it.");
        }
    }

    // The hit of a projectile: a fish in water that it hits goes to the projectile's owner.
    [HarmonyPatch]
    internal static class Projectile_OnHit_Patch
    {
        /// <summary>
        /// May be null after a game change; the patch then does nothing.
        /// </summary>
        private static readonly FieldInfo ProjectileOwner = AccessTools.Field(typeof(Projectile), "m_owner");

        static MethodBase TargetMethod() =>
            AccessTools.Method(typeof(Projectile), "OnHit",
                new[] { typeof(Collider), typeof(Vector3), typeof(bool), typeof(Vector3) });

        static void Postfix(Projectile __instance, Collider __0)
        {
            if (!Plugin.Enabled.Value || !WeaponCatch.Enabled.Value || __0 == null || ProjectileOwner == null) return;
            // Only a character that can carry the fish catches it.
            if (!(ProjectileOwner.GetValue(__instance) is Humanoid owner)) return;
            Fish fish = __0.GetComponent<Fish>();
            if (Plugin.IsInWater(fish)) Plugin.TryPickup(fish, owner);
        }
    }
}
