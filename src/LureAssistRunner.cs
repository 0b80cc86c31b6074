using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace FishingEnhanced
{
    // Actively pulls nearby fish toward the bait, so you don't have to wait for the natural AI to
    // consider the lure. Only steers baits and fish this client owns. Uses Fish/FishingFloat
    // internals via reflection with per-member null checks.
    internal class LureAssistRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds the bait must pass the resting checks before any fish is steered.
        /// </summary>
        private const float SettleTime = 1f;
        /// <summary>
        /// Any of these may be null after a game change. Each use either checks for null or
        /// disables the feature.
        /// </summary>
        private static readonly MethodInfo FloatGetCatch = AccessTools.Method(typeof(FishingFloat), "GetCatch");
        private static readonly FieldInfo FishWaypoint = AccessTools.Field(typeof(Fish), "m_waypoint");
        private static readonly FieldInfo FishHaveWaypoint = AccessTools.Field(typeof(Fish), "m_haveWaypoint");
        private static readonly MethodInfo FishIsHooked = AccessTools.Method(typeof(Fish), "IsHooked");
        private static readonly MethodInfo GetLiquidLevel = AccessTools.Method(typeof(Floating), "GetLiquidLevel",
            new[] { typeof(Vector3), typeof(float), typeof(LiquidType) });

        /// <summary>
        /// Maps a float's instance ID to the time it first passed the resting checks. The entry is
        /// removed when the bait stops qualifying.
        /// </summary>
        private readonly Dictionary<int, float> _settled = new Dictionary<int, float>();
        private float _timer;
        private bool _warned;

        private static float WaterLevelAt(Vector3 pos)
        {
            // Water *surface* at the bait, not the ocean from the player (which strands fish).
            if (GetLiquidLevel != null) try { return (float)GetLiquidLevel.Invoke(null, new object[] { pos, 1f, LiquidType.Water }); }
                catch { /* fall through to zone level */ }
            return ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
        }

        // The bait must float at the surface, over water deep enough, be nearly at rest, and have
        // stayed that way for SettleTime, so a falling or bouncing bait doesn't lure fish onto terrain.
        private bool BaitInWater(FishingFloat ff)
        {
            Vector3 pos = ff.transform.position;
            float level = WaterLevelAt(pos);
            // Example: at level 30 the bait must sit between 28.5 and 30.4.
            if (pos.y > level + 0.4f || pos.y < level - 1.5f) return false; // must be floating AT the surface
            // Ground less than 0.5 m below the surface counts as too shallow.
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetSolidHeight(pos) > level - 0.5f) return false;
            Rigidbody rb = ff.GetComponent<Rigidbody>();
            if (rb != null && Mathf.Abs(rb.linearVelocity.y) > 1.5f) return false; // falling/bobbing, not resting
            return true;
        }

        // True once the bait has passed the resting checks for SettleTime.
        private bool Settled(FishingFloat ff)
        {
            int id = ff.GetInstanceID();
            // The first qualifying check only records the time. With 0.5 s ticks, steering starts
            // about two checks later.
            if (!_settled.TryGetValue(id, out float since)) { _settled[id] = Time.time; return false; }
            return Time.time - since >= SettleTime;
        }

        private void Update()
        {
            if (!Plugin.Enabled.Value || !FishingTweaks.LureAssist.Value) return;
            // Throttles the scan to roughly every 0.5 s.
            if ((_timer -= Time.deltaTime) > 0f) return;
            _timer = 0.5f;

            if (FishWaypoint == null || FishHaveWaypoint == null)
            {
                if (!_warned) { _warned = true; FishingTweaks.Log.LogWarning("LureAssist disabled: Fish waypoint fields not found (game update?)."); }
                return;
            }

            FishingFloat[] floats = Object.FindObjectsByType<FishingFloat>(FindObjectsSortMode.None);
            // With no floats left, every stored settle time is stale.
            if (floats.Length == 0) { _settled.Clear(); return; }
            Fish[] fishes = Object.FindObjectsByType<Fish>(FindObjectsSortMode.None);
            float range = FishingTweaks.LureAssistRange.Value;

            foreach (FishingFloat ff in floats)
            {
                if (ff == null) continue;
                ZNetView floatNv = ff.GetComponent<ZNetView>();
                // Only baits this client owns are considered.
                if (floatNv == null || !floatNv.IsValid() || !floatNv.IsOwner()) continue;
                if (!BaitInWater(ff)) { _settled.Remove(ff.GetInstanceID()); continue; }
                if (!Settled(ff)) continue;
                // A float that already has a catch stops luring.
                if (FloatGetCatch != null && FloatGetCatch.Invoke(ff, null) != null) continue; // already hooked something
                // Aim a little below the bait, mid-water.
                Vector3 target = ff.transform.position + Vector3.down * 0.5f;

                foreach (Fish fish in fishes)
                {
                    if (fish == null || !Plugin.IsInWater(fish)) continue;
                    if (FishIsHooked != null && (bool)FishIsHooked.Invoke(fish, null)) continue;
                    if (Vector3.Distance(fish.transform.position, target) > range) continue;
                    ZNetView fishNv = fish.GetComponent<ZNetView>();
                    // Only fish this client owns get their waypoint written.
                    if (fishNv == null || !fishNv.IsValid() || !fishNv.IsOwner()) continue;

                    // If a fish is in range of several baits, the last float in the array wins.
                    FishWaypoint.SetValue(fish, target);  // direct field writes
                    FishHaveWaypoint.SetValue(fish, true);
                }
            }
        }
    }
}
