// Stand-in for the game, which is not on this machine: only the members that src/ names or
// finds through AccessTools, and those the example and the tests call. Fields start with
// prefab-like values; the rest returns the state that the host set.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Character : MonoBehaviour { }
public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public float m_stamina = 100f;
    public bool m_dead;
    public GameObject m_hovering;

    public bool IsDead() => m_dead;
    public GameObject GetHoverObject() => m_hovering;
    public void UseStamina(float v) => m_stamina -= v;
}

public class Fish : MonoBehaviour
{
    public class BaitSetting
    {
        public float m_chance;
    }

    public string m_name = "Fish";
    public float m_baseHookChance = 0.5f;
    public List<BaitSetting> m_baits = new List<BaitSetting>
        { new BaitSetting { m_chance = 0.5f }, new BaitSetting { m_chance = 0.2f } };
    public Vector3 m_waypoint;
    public bool m_haveWaypoint;
    // The float this fish is hooked on, if any.
    public FishingFloat m_fishingFloat;

    private void Awake() { }

    // The vanilla interaction picks a fish up only when it lies out of water.
    public bool Interact(Humanoid character, bool repeat, bool alt) =>
        !repeat && IsOutOfWater() && Pickup(character);

    public string GetHoverText() => Localization.instance.Localize(IsOutOfWater()
        ? GetHoverName() + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup"
        : GetHoverName());

    public string GetHoverName() => m_name;

    public bool Pickup(Humanoid character)
    {
        Destroy(gameObject);
        return true;
    }

    public bool IsOutOfWater() => transform.position.y > ZoneSystem.instance.m_waterLevel;
    public bool IsHooked() => m_fishingFloat != null;
}

public class FishingFloat : MonoBehaviour
{
    public float m_pullLineSpeed = 1f;
    public float m_moveForce = 10f;
    public float m_range = 10f;
    // Stamina the owner spends each physics tick while the float holds a catch.
    public float m_hookedStaminaDrain = 10f;
    public Player m_owner;
    public Fish m_catch;

    private void Awake() { }

    private void FixedUpdate()
    {
        if (GetCatch() != null && m_owner != null) m_owner.UseStamina(m_hookedStaminaDrain);
    }

    public Fish GetCatch() => m_catch;
}

// An arrow or a thrown spear.
public class Projectile : MonoBehaviour
{
    public Character m_owner;
    public bool m_didHit;

    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal) => m_didHit = true;
}

public static class ZInput
{
    // The frame on which each button goes down.
    private static readonly Dictionary<string, int> m_downFrame = new Dictionary<string, int>();

    // The host presses a button: it goes down on the next frame.
    public static void PressButton(string name) => m_downFrame[name] = Time.frameCount + 1;
    public static bool GetButtonDown(string name) => m_downFrame.TryGetValue(name, out int frame) && frame == Time.frameCount;
}

public static class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class Minimap
{
    public static bool m_open;
    public static bool IsOpen() => m_open;
}

public static class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_hasFocus;

    private void Awake() => instance = this;
    public bool HasFocus() => m_hasFocus;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
}

public class Localization
{
    public static readonly Localization instance = new Localization();
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>
        { { "KEY_Use", "E" }, { "inventory_pickup", "Pick up" } };

    // Replaces each $word that has a translation.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public class ZNetView : MonoBehaviour
{
    public bool m_valid = true;
    public bool m_isOwner = true;

    public bool IsValid() => m_valid;
    public bool IsOwner() => m_isOwner;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    // The height of the ground, the same everywhere in this host's world.
    public float m_groundHeight = 20f;

    private void Awake() => instance = this;
    public float GetSolidHeight(Vector3 p) => m_groundHeight;
}

public enum LiquidType { Water, Tar }

public class Floating : MonoBehaviour
{
    public static float GetLiquidLevel(Vector3 p, float waveFactor = 1f, LiquidType type = LiquidType.Water) =>
        ZoneSystem.instance.m_waterLevel;
}
