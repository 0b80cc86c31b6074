using System;
using FishingEnhanced;
using UnityEngine;

// The patches, the settings and the game's statics are global.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FishingEnhanced.Tests
{
    // The host, as the example plays it: loads Plugin as the loader does, then a world with water
    // at 30 m over ground at 20 m, the local player on the shore and the camera facing the water.
    internal sealed class World : IDisposable
    {
        public readonly Plugin Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        public readonly ZoneSystem Zone = new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        public readonly Player Player = Spawn<Player>(new Vector3(0f, 30f, 0f));

        public World()
        {
            Player.m_localPlayer = Player;
            new GameObject("Camera").AddComponent<GameCamera>().transform.position = new Vector3(0f, 31f, 0f);
        }

        public static T Spawn<T>(Vector3 position) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.position = position;
            go.AddComponent<ZNetView>();
            go.AddComponent<Collider>();
            go.AddComponent<Rigidbody>();
            return go.AddComponent<T>();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        public static void PressUse()
        {
            ZInput.PressButton("Use");
            Frames(1);
        }

        // Destroying the loader's object unloads the plugin; the world goes with it.
        public void Dispose()
        {
            foreach (GameObject go in UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None))
                UnityEngine.Object.Destroy(go);
        }
    }
}
