using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace FishingEnhanced
{

    // All the "easier fishing" knobs in one place. Fields are scaled by name via reflection
    // instead of hard-coding names that could drift between game versions.
    internal static class FishingTweaks
    {
        /// <summary>
        /// Keys combine type name and candidate list, so each missing-field warning appears once
        /// per type and list for the whole session.
        /// </summary>
        private static readonly HashSet<string> Logged = new HashSet<string>();

        // Field names vary slightly across game versions, so each option lists a few candidates;
        // Scale() applies whichever ones exist.
        internal static readonly string[] FloatReelFields = { "m_pullLineSpeed", "m_moveForce" };
        internal static readonly string[] FloatRangeFields = { "m_range" };
        internal static readonly string[] FishHookFields = { "m_baseHookChance" };

        internal static ConfigEntry<float> ReelSpeedMultiplier;
        internal static ConfigEntry<float> StaminaMultiplier;
        internal static ConfigEntry<float> LureRangeMultiplier;
        internal static ConfigEntry<float> HookChanceMultiplier;
        internal static ConfigEntry<bool> LureAssist;
        internal static ConfigEntry<float> LureAssistRange;
        internal static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("FishingEnhanced.Tweaks");

        internal static void BindConfig(ConfigFile config)
        {
            ReelSpeedMultiplier = config.Bind("3 - Fishing Rod", "ReelSpeedMultiplier", 2f,
                new ConfigDescription("Multiplier for how fast the rod reels in the line (1 = vanilla).",
                    new AcceptableValueRange<float>(0.1f, 10f)));
            StaminaMultiplier = config.Bind("3 - Fishing Rod", "StaminaMultiplier", 0.5f,
                new ConfigDescription("Multiplier for stamina used while reeling / fighting a fish (0 = free, 1 = vanilla).",
                    new AcceptableValueRange<float>(0f, 5f)));
            LureRangeMultiplier = config.Bind("4 - Lure", "LureRangeMultiplier", 4f,
                new ConfigDescription("Multiplier for how far away fish notice the bait (1 = vanilla).",
                    new AcceptableValueRange<float>(1f, 20f)));
            HookChanceMultiplier = config.Bind("4 - Lure", "HookChanceMultiplier", 3f,
                new ConfigDescription("Multiplier for the chance a fish bites the bait (capped at 100%).",
                    new AcceptableValueRange<float>(1f, 20f)));
            LureAssist = config.Bind("4 - Lure", "LureAssist", true,
                "Actively steer nearby fish toward your bait while it's in the water.");
            LureAssistRange = config.Bind("4 - Lure", "LureAssistRange", 25f,
                new ConfigDescription("Radius (m) around the bait that LureAssist pulls fish from.",
                    new AcceptableValueRange<float>(5f, 60f)));

            // BindConfig is called once from Plugin.Awake; each call creates another runner
            // object.
            var go = new GameObject("FishingEnhanced_LureAssist");
            // The runner survives scene loads and is hidden from the hierarchy and never saved
            // with a scene.
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<LureAssistRunner>();
        }

        // Multiply every float field among `names` on obj (each clamped to max if given);
        // warns once per type if none of the candidates exist.
        internal static int Scale(object obj, string[] names, float mult, float? max = null)
        {
            // Missing names and non-float fields are skipped. Example: m_range 10 with multiplier
            // 4 becomes 40.
            int applied = 0;
            foreach (string name in names)
            {
                FieldInfo f = AccessTools.Field(obj.GetType(), name);
                if (f == null || f.FieldType != typeof(float)) continue;
                float v = (float)f.GetValue(obj) * mult;
                // The cap applies after scaling: 0.5 * 3 = 1.5 is stored as 1.
                if (max.HasValue) v = Mathf.Min(v, max.Value);
                f.SetValue(obj, v);
                applied++;
            }
            // Zero matches only logs; the object keeps its vanilla values.
            if (applied == 0) LogMissingOnce(obj.GetType(), names);
            return applied;
        }

        /// <summary>
        /// m_baits is read as a non-generic IList, so the entry type never has to be known here.
        /// </summary>
        internal static void ScaleBaitChances(Fish fish, float mult)
        {
            FieldInfo f = AccessTools.Field(typeof(Fish), "m_baits");
            // A missing field, a null list or a non-list value leaves the fish unchanged.
            if (!(f?.GetValue(fish) is IList baits)) return;
            foreach (object entry in baits)
            {
                if (entry == null) continue;
                FieldInfo chance = AccessTools.Field(entry.GetType(), "m_chance");
                if (chance == null || chance.FieldType != typeof(float)) continue;
                // Bite chance is capped at 1. Example: 0.4 * 3 = 1.2 is stored as 1.
                chance.SetValue(entry, Mathf.Min((float)chance.GetValue(entry) * mult, 1f));
            }
        }

        private static void LogMissingOnce(Type type, string[] names)
        {
            string key = type.Name + ":" + string.Join(",", names);
            if (!Logged.Add(key)) return;
            // Only fields declared directly on this type are listed, not inherited ones.
            var floats = AccessTools.GetDeclaredFields(type).Where(f => f.FieldType == typeof(float)).Select(f => f.Name);
            Log.LogWarning($"None of [{string.Join(", ", names)}] found on {type.Name}. Available float fields: {string.Join(", ", floats)}");
        }
    }

    // Scale reel speed + lure range when a FishingFloat comes into existence. Falls back to
    // Start if Awake isn't found.
    [HarmonyPatch]
    internal static class FishingFloat_Awake_Patch
    {
        static MethodBase TargetMethod() =>
            AccessTools.Method(typeof(FishingFloat), "Awake")
            ?? AccessTools.Method(typeof(FishingFloat), "Start");

        static void Postfix(FishingFloat __instance)
        {
            // Scaling happens once per instance at creation, so a float made while disabled keeps
            // vanilla values, and a multiplier change only affects floats created afterwards.
            if (!Plugin.Enabled.Value) return;
            FishingTweaks.Scale(__instance, FishingTweaks.FloatReelFields, FishingTweaks.ReelSpeedMultiplier.Value);
            FishingTweaks.Scale(__instance, FishingTweaks.FloatRangeFields, FishingTweaks.LureRangeMultiplier.Value);
        }
    }

    // Flag whether we're inside FishingFloat's physics tick (which is what drains stamina while
    // reeling / holding a fish). Harmony's finalizer runs even if the method throws.
    [HarmonyPatch(typeof(FishingFloat), "FixedUpdate")]
    internal static class FishingFloat_FixedUpdate_Patch
    {
        /// <summary>
        /// This is a static flag read by the stamina prefix. It is true only while FixedUpdate
        /// runs, because the finalizer clears it even when the method throws.
        /// </summary>
        internal static bool InFloatUpdate;

        static void Prefix() => InFloatUpdate = true;
        static void Finalizer() => InFloatUpdate = false;
    }

    // Scale stamina drain while a FishingFloat is reeling / racing a fish.
    [HarmonyPatch]
    internal static class Player_UseStamina_Patch
    {
        /// <summary>
        /// The Player override is preferred, with the Character method as the fallback.
        /// </summary>
        static MethodBase TargetMethod() =>
            AccessTools.Method(typeof(Player), "UseStamina")
            ?? AccessTools.Method(typeof(Character), "UseStamina");

        /// <summary>
        /// __0 is the first argument, the stamina amount, and it is changed before the original
        /// runs. Example: 10 * 0.5 = 5; a multiplier of 0 makes it free.
        /// </summary>
        static void Prefix(Character __instance, ref float __0)
        {
            if (!Plugin.Enabled.Value || !FishingFloat_FixedUpdate_Patch.InFloatUpdate) return;
            // Other characters draining stamina during the same tick are left alone.
            if (__instance != Player.m_localPlayer) return;
            __0 *= FishingTweaks.StaminaMultiplier.Value;
        }
    }

    // Make fish easier to hook: scale baits' bite chance and base hook chance right after they're
    // instantiated from their prefab (Awake — guarded by a Start fallback).
    [HarmonyPatch]
    internal static class Fish_Awake_Patch
    {
        static MethodBase TargetMethod() =>
            AccessTools.Method(typeof(Fish), "Awake")
            ?? AccessTools.Method(typeof(Fish), "Start");

        static void Postfix(Fish __instance)
        {
            if (!Plugin.Enabled.Value) return;
            // Base hook chance is capped at 1 like the bait chances.
            FishingTweaks.Scale(__instance, FishingTweaks.FishHookFields, FishingTweaks.HookChanceMultiplier.Value, 1f);
            FishingTweaks.ScaleBaitChances(__instance, FishingTweaks.HookChanceMultiplier.Value);
        }
    }
}
