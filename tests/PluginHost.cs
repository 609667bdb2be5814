using Example;

// The stand-in engine is static, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MinecraftMoon.Tests
{
    /// <summary>Loads the plug-in once per test process, as the loader does (through the example's host).</summary>
    internal static class PluginHost
    {
        internal static void Load() => Host.LoadPlugin();
    }
}
