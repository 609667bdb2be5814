/*
 * Runs the example program as its own dotnet process in a fresh temporary folder, with a config
 * file there that turns on AutoTest, its quick mode and the scene dump. The test reads all of the
 * program's standard output and waits for it to exit. It then checks the log for the landing, for
 * no errors and for the quit request. Next it compares the position logged after leaving through
 * the main entrance with the generator's point for the plugin's world seed. Last, it checks that
 * the eight outside AI nodes in the dumped scene file stand on the generated ground.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MinecraftMoon.World;
using UnityEngine;
using Xunit;

namespace MinecraftMoon.Tests
{
    /// <summary>Issue 10: job 12, started as a user starts it: the example with Test.AutoTest on.</summary>
    public class AutoTestTests
    {
        public AutoTestTests() => PluginHost.Load();

        static Vector3 Parse(Match m) => new Vector3(
            float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
            float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
            float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture));

        /// <summary>
        /// Captures three signed decimals printed as "(x, y, z)", such as "(12.50, -3.00, 7.25)";
        /// Parse turns groups 1 to 3 into a Vector3 with the invariant culture.
        /// </summary>
        const string Position = @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)";

        [Fact]
        public void AutoTestLandsDumpsTheSceneAndQuitsWithoutError()
        {
            var dir = Directory.CreateTempSubdirectory("minecraftmoon").FullName;
            var config = Path.Combine(dir, "BepInEx", "config");
            Directory.CreateDirectory(config);
            // The process below gets dir as its working directory, so this file sits at
            // BepInEx/config/sytalio.minecraftmoon.cfg under it.
            File.WriteAllText(Path.Combine(config, "sytalio.minecraftmoon.cfg"), "[Test]\nAutoTest = true\nAutoTestQuick = true\nDumpScene = true\n");
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll")) { WorkingDirectory = dir, RedirectStandardOutput = true };
            using (var example = Process.Start(start))
            {
                // Output is read to the end before waiting, as .NET advises: a child that fills
                // the redirected pipe would block, and WaitForExit would then never return.
                string log = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                Assert.Contains("[AutoTest] Lune : 64 Overworld", log);
                Assert.Contains("[AutoTest] Aucune erreur.", log);
                Assert.Contains("quit asked True", log);

                // Through the main entrance and out again: the player stands at the generator's point.
                var w = Generator.Generate(Plugin.WorldSeed.Value);
                // If the position is printed with two decimals, each axis is off by at most 0.005,
                // about 0.0087 in all, which stays under the 0.01 allowed here.
                Assert.True((Parse(Regex.Match(log, "Ressorti : dehors=True pos=" + Position)) - w.Points["main_entrance_exit"]).magnitude < .01f);

                // The dump is real: the AI nodes stand on the ground of the world.
                var dump = File.ReadAllText(Path.Combine(config, "MinecraftMoon", "autotest", "scene_Level1Experimentation.txt"));
                var nodes = Regex.Matches(dump, "OutsideAINode\\d+ .*pos=" + Position).Select(Parse).ToList();
                Assert.Equal(8, nodes.Count);
                Assert.All(nodes, p =>
                {
                    int x = VoxelWorld.BX(p.x), z = VoxelWorld.BZ(p.z);
                    // BX and BZ map each node to its block column; the node must sit 0.2 above
                    // StandOn on that column's top solid block, compared to two decimals.
                    Assert.Equal(VoxelWorld.StandOn(x, w.TopSolid(x, z), z).y + .2f, p.y, 2);
                });
            }
            Directory.Delete(dir, true);
        }
    }
}
