/*
 * Each test lands the ship on the moon through JobTests.LandOnMoon, after loading the plug-in
 * first and resetting the engine afterwards. The tests check that MoonBuilder's world is built
 * inside the level's scene and dropped on unload, and that the entrances, lava and quicksand
 * triggers match the world's points and zones. They also check that chests get one treasure each
 * only while the option is on, and that the sky's day factor follows the clock.
 */
using System;
using System.Linq;
using MinecraftMoon.World;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace MinecraftMoon.Tests
{
    /// <summary>Issue 5: landing on the moon builds its world, its treasures and its sky.</summary>
    public class MoonTests : IDisposable
    {
        public MoonTests() => PluginHost.Load();

        public void Dispose() => UnityEngine.Engine.Reset();

        /// <summary>The ship, routed to the moon, landing on it.</summary>
        static Scene Land() => SceneManager.GetSceneByName(JobTests.LandOnMoon().currentLevel.sceneName);

        /// <summary>
        /// Two positions count as equal when their squared distance is under 1e-4, which means
        /// closer than 0.01.
        /// </summary>
        static bool Near(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-4f;

        [Fact]
        public void LandingBuildsTheWorldAndUnloadingDropsIt()
        {
            var scene = Land();
            Assert.True(MoonBuilder.Built);
            var w = MoonBuilder.World;
            var root = GameObject.Find("MinecraftWorld");
            Assert.Equal(scene.handle, root.scene.handle);

            var chunks = root.transform.Cast<Transform>().Where(t => t.name.StartsWith("Chunk_")).ToList();
            // The world root must hold 19 × 19 = 361 children named Chunk_, and each of them must
            // have at least one non-empty mesh.
            Assert.Equal(19 * 19, chunks.Count);
            Assert.All(chunks, c => Assert.Contains(c.GetComponentsInChildren<MeshFilter>(), m => m.sharedMesh.vertexCount > 0));

            foreach (var e in Object.FindObjectsOfType<EntranceTeleport>().Where(e => e.isEntranceToBuilding))
            {
                // Entrance id 0 maps to the main_entrance point and any other id maps to
                // fire_exit; the same key with _exit added must match the entrance's
                // entrancePoint.
                string key = e.entranceId == 0 ? "main_entrance" : "fire_exit";
                Assert.True(Near(w.Points[key], e.transform.position), key);
                Assert.True(Near(w.Points[key + "_exit"], e.entrancePoint.position), key + "_exit");
            }

            var lava = root.GetComponentsInChildren<LavaTrigger>();
            Assert.Equal(w.LavaZones.Count, lava.Length);
            // Every lava zone needs exactly one trigger box centred on it, and every quicksand
            // trigger must be flagged as water.
            Assert.All(w.LavaZones, b => Assert.Contains(lava, l => Near(l.transform.position, b.center) && l.GetComponent<BoxCollider>().isTrigger));
            Assert.All(root.GetComponentsInChildren<QuicksandTrigger>(), q => Assert.True(q.isWater));

            SceneManager.UnloadSceneAsync(scene);
            Assert.False(MoonBuilder.Built);
            Assert.Null(MoonBuilder.World);
        }

        [Fact]
        public void EachChestGetsOneTreasureWhenTheOptionIsOn()
        {
            Land();
            var chests = MoonBuilder.World.Treasures;
            var items = Object.FindObjectsOfType<GrabbableObject>();
            Assert.Equal(chests.Count, items.Length);
            Assert.All(items, g =>
            {
                // A treasure must sit above its chest point by its item's verticalOffset, and its
                // scrap value must lie within the item's min and max.
                Assert.Contains(chests, c => Near(c + Vector3.up * g.itemProperties.verticalOffset, g.transform.position));
                Assert.InRange(g.scrapValue, g.itemProperties.minValue, g.itemProperties.maxValue);
            });
            // Each treasure lies on a chest, with room: the library's shelves (every seed) and the
            // cave's rubble (seeds 7 and 50) once covered or replaced one.
            foreach (var w in new[] { MoonBuilder.World, Generator.Generate(7), Generator.Generate(50) })
                Assert.All(w.Treasures, t =>
                {
                    // The treasure's coordinates are turned into block indices; the block below
                    // must be a chest and the treasure's own block must be air.
                    int x = VoxelWorld.BX(t.x), y = VoxelWorld.BY(t.y), z = VoxelWorld.BZ(t.z);
                    Assert.Equal((B.Chest, B.Air), (w.Get(x, y - 1, z), w.Get(x, y, z)));
                });
            // The reset clears the first landing's items before the moon is landed again with
            // treasures turned off.
            UnityEngine.Engine.Reset();

            // The finally block turns the option back on, so a failed assertion cannot leave it
            // off for later tests.
            Plugin.Treasures.Value = false;
            try
            {
                Land();
                Assert.Empty(Object.FindObjectsOfType<GrabbableObject>());
            }
            finally { Plugin.Treasures.Value = true; }
        }

        [Fact]
        public void DayFactorFollowsTheTimeOfDay()
        {
            Land();
            var tod = TimeOfDay.Instance;
            // A fifth of the day must read as daylight, above 0.9, and 93% of the day as night,
            // below 0.1; each value is read after one engine step.
            tod.globalTime = tod.totalTime * 0.2f;
            UnityEngine.Engine.Step();
            Assert.True(SkyController.DayFactor > 0.9f);
            tod.globalTime = tod.totalTime * 0.93f;
            UnityEngine.Engine.Step();
            Assert.True(SkyController.DayFactor < 0.1f);
        }
    }
}
