using UnityEngine;

// The stand-in engine is static, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MinecraftMoon.Tests
{
    /// <summary>Loads the plug-in once per test process, as the loader does.</summary>
    internal static class PluginHost
    {
        static bool loaded;

        internal static void Load()
        {
            if (loaded) return;
            loaded = true;
            new GameObject("BepInEx").AddComponent<Plugin>();
        }
    }
}
