/*
 * The plug-in is loaded once and the test checks what it registers: the 13 items as scrap in
 * McItems order, a single enemy whose prefab carries CreeperAI, exactly four patched host methods,
 * and a log line for the load.
 */
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using MinecraftMoon.Items;
using Xunit;

namespace MinecraftMoon.Tests
{
    /// <summary>Job 1: the loader adds Plugin to a GameObject.</summary>
    public class PluginTests
    {
        [Fact]
        public void LoadingRegistersTheItemsAndTheCreeperAndPatchesTheHost()
        {
            PluginHost.Load();

            Assert.Equal(McItems.All.Select(d => d.Item), LethalLib.Modules.Items.scrapItems.Select(s => s.item));
            Assert.Equal(13, LethalLib.Modules.Items.scrapItems.Count);
            var creeper = Assert.Single(LethalLib.Modules.Enemies.spawnableEnemies);
            Assert.Same(Plugin.CreeperType, creeper.enemy);
            Assert.True(creeper.enemy.enemyPrefab.GetComponent<CreeperAI>() != null);

            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            // Patched methods are compared as Type.Method names sorted alphabetically, so the
            // order of patching does not matter.
            Assert.Equal(new[] { "PlayerControllerB.KillPlayer", "RoundManager.SpawnScrapInLevel", "StartOfRound.Awake", "Terminal.Start" }, patched.OrderBy(n => n));
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("MinecraftMoon 1.0.0 chargé"));
        }
    }
}
