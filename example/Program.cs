// Plays the host: loads Plugin as the mod loader does, sets up a small world as the game does,
// plays its frames and prints what each job did.
using FishingEnhanced;
using UnityEngine;

static class Program
{
    static T Spawn<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        go.AddComponent<Collider>();
        return go.AddComponent<T>();
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    static string Gone(Object fish) => fish == null ? "picked up" : "still there";

    static void Main()
    {
        // The loader: Awake binds the settings and applies every patch.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        // The world: water at 30 m over ground at 20 m, the player on the shore facing the water.
        new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        Player player = Spawn<Player>("Player", new Vector3(0f, 30f, 0f));
        Player.m_localPlayer = player;
        new GameObject("Camera").AddComponent<GameCamera>().transform.position = new Vector3(0f, 31f, 0f);
        Fish near = Spawn<Fish>("near fish", new Vector3(0f, 29.5f, 1.5f));
        Fish side = Spawn<Fish>("side fish", new Vector3(1f, 29.8f, 1.5f));
        Fish far = Spawn<Fish>("far fish", new Vector3(0f, 29.5f, 6f));
        Fish lured = Spawn<Fish>("lured fish", new Vector3(3f, 28f, 18f));

        ZInput.PressButton("Use");
        Frames(1);
        System.Console.WriteLine($"Use key: near fish {Gone(near)}, side fish {Gone(side)}, far fish {Gone(far)}");
        System.Console.WriteLine($"Hover over the side fish: \"{side.GetHoverText().Replace('\n', ' ')}\"");
        bool interacted = side.Interact(player, false, false);
        System.Console.WriteLine($"Interact with the side fish: {interacted}, side fish {Gone(side)}");
        System.Console.WriteLine($"Hook chances of a fish: base {lured.m_baseHookChance}, baits "
            + string.Join(", ", lured.m_baits.ConvertAll(b => b.m_chance)));

        // The player casts: the float rests on the water.
        FishingFloat cast = Spawn<FishingFloat>("FishingFloat", new Vector3(0f, 30f, 15f));
        cast.gameObject.AddComponent<Rigidbody>();
        cast.m_owner = player;
        System.Console.WriteLine($"Float: pull line speed {cast.m_pullLineSpeed}, move force {cast.m_moveForce}, range {cast.m_range}");
        Frames(100);
        System.Console.WriteLine($"Lure assist: lured fish heads to {lured.m_waypoint} (bait at {cast.transform.position})");

        cast.m_catch = lured;
        lured.m_fishingFloat = cast;
        float stamina = player.m_stamina;
        Frames(10);
        System.Console.WriteLine($"Reeling for 10 ticks used {stamina - player.m_stamina} stamina "
            + $"(the game would use {10 * cast.m_hookedStaminaDrain})");

        Fish shot = Spawn<Fish>("shot fish", new Vector3(0f, 29f, 8f));
        Projectile arrow = Spawn<Projectile>("arrow", new Vector3(0f, 29f, 8f));
        arrow.m_owner = player;
        arrow.OnHit(shot.GetComponent<Collider>(), shot.transform.position, true, Vector3.up);
        System.Console.WriteLine($"Arrow hits a fish in the water: shot fish {Gone(shot)}");
    }
}
