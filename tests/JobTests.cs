/*
 * Tests the plugin end to end against the stub game: each test builds a World, spawns objects at
 * chosen spots around the player at the origin facing +z over water at 30 m, then plays frames,
 * presses Use or calls patched game methods, and asserts on the stub state left behind. Since
 * settings are shared statics and Dispose only destroys objects, a test that changes PickupRange
 * or WeaponCatch.Enabled sets it back itself.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static FishingEnhanced.Tests.World;

namespace FishingEnhanced.Tests
{
    public class JobTests
    {
        // A type with none of the rod's candidate fields, as after a game change.
        private class Renamed { public float m_speed = 1f; }

        [Fact]
        public void Loading_applies_every_patch_and_starts_the_runner_until_the_plugin_is_destroyed()
        {
            using var world = new World();
            var harmony = new Harmony(Plugin.ModGuid);
            int patchClasses = typeof(Plugin).Assembly.GetTypes().Count(t => t.IsDefined(typeof(HarmonyPatch), false));
            Assert.Equal(patchClasses, harmony.GetPatchedMethods().Count());
            Assert.Single(Object.FindObjectsByType<LureAssistRunner>(FindObjectsSortMode.None));

            Object.Destroy(world.Plugin.gameObject);
            Assert.Empty(harmony.GetPatchedMethods());
        }

        [Fact]
        public void Use_key_picks_up_the_best_aimed_fish_in_water_within_range()
        {
            using var world = new World();
            Fish best = Spawn<Fish>(new Vector3(0f, 29.5f, 1.5f)), side = Spawn<Fish>(new Vector3(1f, 29.8f, 1.5f));
            Fish behind = Spawn<Fish>(new Vector3(0f, 29.9f, -0.2f)), dry = Spawn<Fish>(new Vector3(0f, 30.5f, 1f));
            Fish far = Spawn<Fish>(new Vector3(0f, 29.5f, 3f));

            // Not without the key, with a panel open, with something hovered, or out of range.
            Frames(1);
            InventoryGui.m_visible = true;
            PressUse();
            InventoryGui.m_visible = false;
            world.Player.m_hovering = far.gameObject;
            PressUse();
            world.Player.m_hovering = null;
            // At 1 m even best is out of reach; the stub's entry takes 1 unclamped, and the range
            // goes back to 2.5 before the real press.
            Plugin.PickupRange.Value = 1f;
            PressUse();
            Plugin.PickupRange.Value = 2.5f;
            Assert.True(best != null);

            // One press takes only best, although side is also in range and in water, so a press
            // takes one fish, the one ahead.
            PressUse();
            Assert.True(best == null);
            Assert.All(new[] { side, behind, dry, far }, fish => Assert.True(fish != null));
        }

        [Fact]
        public void Interact_and_hover_text_pick_up_a_fish_in_water_and_leave_vanilla_out_of_it()
        {
            using var world = new World();
            Fish wet = Spawn<Fish>(new Vector3(0f, 29f, 5f)), dry = Spawn<Fish>(new Vector3(0f, 31f, 5f));
            const string prompt = "Fish\n[<color=yellow><b>E</b></color>] Pick up";
            Assert.Equal(prompt, wet.GetHoverText());
            Assert.Equal(prompt, dry.GetHoverText());

            // Holding the key runs vanilla, which leaves a fish in water.
            Assert.False(wet.Interact(world.Player, true, false));
            // The stub's vanilla Interact returns false in water, so this true comes from the
            // plugin; dry, at y 31, is taken by the vanilla path.
            Assert.True(wet.Interact(world.Player, false, false));
            Assert.True(wet == null);
            Assert.True(dry.Interact(world.Player, false, false));
            Assert.True(dry == null);
        }

        [Fact]
        public void A_new_float_reels_faster_and_lures_farther_and_missing_fields_warn_once()
        {
            using var world = new World();
            FishingFloat bait = Spawn<FishingFloat>(new Vector3(0f, 30f, 15f));
            Assert.Equal((2f, 20f, 40f), (bait.m_pullLineSpeed, bait.m_moveForce, bait.m_range));

            var renamed = new Renamed();
            var output = new StringWriter();
            TextWriter stdout = System.Console.Out;
            // The stub logger writes to standard output; finally restores it even if an assert
            // throws.
            System.Console.SetOut(output);
            try
            {
                // Both calls find nothing and return 0, yet the regex must match once: the warning
                // for a type is logged a single time.
                Assert.Equal(0, FishingTweaks.Scale(renamed, FishingTweaks.FloatReelFields, 2f));
                Assert.Equal(0, FishingTweaks.Scale(renamed, FishingTweaks.FloatReelFields, 2f));
            }
            finally { System.Console.SetOut(stdout); }
            // Renamed's only field is not a candidate, so it stays 1.
            Assert.Equal(1f, renamed.m_speed);
            Assert.Single(Regex.Matches(output.ToString(), "None of .* found on Renamed"));
        }

        [Fact]
        public void Reeling_costs_the_local_player_less_stamina_only_inside_the_float_update()
        {
            using var world = new World();
            Player other = Spawn<Player>(new Vector3(5f, 30f, 0f));
            FishingFloat mine = Spawn<FishingFloat>(new Vector3(0f, 30f, 15f)), theirs = Spawn<FishingFloat>(new Vector3(5f, 30f, 15f));
            mine.m_owner = world.Player;
            theirs.m_owner = other;
            mine.m_catch = theirs.m_catch = Spawn<Fish>(new Vector3(0f, 29f, 15f));

            Frames(1);
            Assert.Equal(95f, world.Player.m_stamina);
            Assert.Equal(90f, other.m_stamina);
            world.Player.UseStamina(10f);
            Assert.Equal(85f, world.Player.m_stamina);
        }

        [Fact]
        public void A_new_fish_bites_more_often_capped_at_certain()
        {
            using var world = new World();
            Fish fish = Spawn<Fish>(new Vector3(0f, 29f, 5f));
            Assert.Equal(1f, fish.m_baseHookChance);
            Assert.Equal(1f, fish.m_baits[0].m_chance);
            Assert.Equal(0.6f, fish.m_baits[1].m_chance, 5);
        }

        [Fact]
        public void Lure_assist_steers_fish_in_range_under_a_bait_resting_over_deep_water()
        {
            using var world = new World();
            FishingFloat bait = Spawn<FishingFloat>(new Vector3(0f, 30f, 15f));
            Fish near = Spawn<Fish>(new Vector3(3f, 28f, 18f)), hooked = Spawn<Fish>(new Vector3(2f, 28f, 16f));
            Fish far = Spawn<Fish>(new Vector3(0f, 28f, 45f));
            hooked.m_fishingFloat = bait;

            Frames(30);
            Assert.False(near.m_haveWaypoint);
            Frames(100);
            Assert.True(near.m_haveWaypoint);
            Assert.Equal(new Vector3(0f, 29.5f, 15f), near.m_waypoint);
            Assert.False(hooked.m_haveWaypoint || far.m_haveWaypoint);

            // A bait in shallow water, falling, or not owned lures nothing.
            foreach (System.Action<bool> state in new System.Action<bool>[] {
                on => world.Zone.m_groundHeight = on ? 29.8f : 20f,
                on => bait.GetComponent<Rigidbody>().linearVelocity = on ? Vector3.down * 3f : default,
                on => bait.GetComponent<ZNetView>().m_isOwner = !on })
            {
                near.m_haveWaypoint = false;
                state(true);
                Frames(150);
                state(false);
                Assert.False(near.m_haveWaypoint);
            }
        }

        [Fact]
        public void A_weapon_hit_catches_a_fish_in_water_for_its_owner()
        {
            using var world = new World();
            Fish wet = Spawn<Fish>(new Vector3(0f, 29f, 8f)), dry = Spawn<Fish>(new Vector3(0f, 31f, 8f));
            Fish spared = Spawn<Fish>(new Vector3(1f, 29f, 8f));
            Projectile arrow = Spawn<Projectile>(new Vector3(0f, 30f, 8f));
            arrow.m_owner = world.Player;
            void Hit(Fish fish) => arrow.OnHit(fish.GetComponent<Collider>(), fish.transform.position, true, Vector3.up);

            Hit(dry);
            WeaponCatch.Enabled.Value = false;
            Hit(spared);
            WeaponCatch.Enabled.Value = true;
            Assert.True(dry != null && spared != null);
            Hit(wet);
            Assert.True(wet == null);
        }

        [Fact]
        public void With_the_master_switch_off_the_game_keeps_its_own_ways()
        {
            using var world = new World();
            Plugin.Enabled.Value = false;
            Fish fish = Spawn<Fish>(new Vector3(0f, 29.5f, 1.5f));
            FishingFloat bait = Spawn<FishingFloat>(new Vector3(0f, 30f, 15f));

            PressUse();
            Frames(100);
            Assert.False(fish.Interact(world.Player, false, false));
            Assert.Equal("Fish", fish.GetHoverText());
            Assert.True(fish != null);
            Assert.False(fish.m_haveWaypoint);
            Assert.Equal((0.5f, 1f, 10f), (fish.m_baseHookChance, bait.m_pullLineSpeed, bait.m_range));
        }
    }
}
