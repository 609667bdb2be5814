/*
 * Drives the plugin through the engine stub the way the game's host would. A test boots the ship
 * with Host, calls the host's own private messages or steps Engine frames, and then reads the
 * state the plugin left behind. JobTests cover the moon's registration with its items and the
 * creeper, terminal routing, the creeper's fuse and three items. MoonJobTests share one landed
 * moon from MoonFixture and get a fresh player for each test, for auto-step and lava;
 * AmbientJobTests land again for every test. Plugin settings are static, so a test that changes
 * one restores it in finally, and Dispose resets Engine.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using Example;
using GameNetcodeStuff;
using MinecraftMoon.Items;
using MinecraftMoon.World;
using UnityEngine;
using Xunit;
using Engine = UnityEngine.Engine;
using Object = UnityEngine.Object;

namespace MinecraftMoon.Tests
{
    /// <summary>Issue 7: jobs 2, 3, 6, 7 and 8, each from the host's own call, then the rules they rest on.</summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the plugin host is loaded before each
        /// one.
        /// </summary>
        public JobTests() => PluginHost.Load();

        /// <summary>
        /// Runs after every test of this class, so the next test does not start from this one's
        /// scene.
        /// </summary>
        public void Dispose() => Engine.Reset();

        /// <summary>Runs the host's private message (a second Awake or Start) again.</summary>
        static void Call(object target, string message)
            => target.GetType().GetMethod(message, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);

        /// <summary>
        /// Compares by reference against the Item of every entry in McItems.All.
        /// </summary>
        static bool IsOurs(Item item) => McItems.All.Any(d => d.Item == item);

        [Fact]
        public void ShipAwakeAddsTheMoonOnceWithItsItemsAndTheCreeperForThePuma()
        {
            // The clone is kept for the process: dropping it makes this Awake the process's first.
            MoonRegistry.Level = null;
            var sor = Host.BootShip();
            // Awake runs here a second time, so each Assert.Single below also catches a moon, item
            // or creeper that was added twice.
            Call(sor, "Awake");

            var moon = Assert.Single(sor.levels, l => l.PlanetName == "64 Overworld");
            // LevelIndex must point at the very entry that was added, not just at any level of
            // that name.
            Assert.Same(moon, sor.levels[MoonRegistry.LevelIndex]);
            Assert.All(McItems.All, d => Assert.Single(moon.spawnableScrap, s => s.spawnableItem == d.Item));
            Assert.Contains(moon.spawnableScrap, s => s.spawnableItem.itemName == "Gold bar");
            Assert.Single(moon.OutsideEnemies, e => e.enemyType == Plugin.CreeperType);
            Assert.DoesNotContain(moon.OutsideEnemies, e => e.enemyType.enemyPrefab.GetComponent<PumaAI>() != null);
            // Vow keeps its own Puma, and the other moons get no item at weight 0.
            Assert.Contains(sor.levels[1].OutsideEnemies, e => e.enemyType.enemyPrefab.GetComponent<PumaAI>() != null);
            Assert.DoesNotContain(sor.levels[0].spawnableScrap, s => IsOurs(s.spawnableItem));
        }

        [Fact]
        public void ItemsGoToOtherMoonsButTheCompanyWithAWeight_CreeperRarityZeroLeavesNone()
        {
            // The two settings are saved, and the finally block puts them back for the tests that
            // follow.
            int weight = Plugin.ItemsOnOtherMoons.Value, rarity = Plugin.CreeperRarity.Value;
            Plugin.ItemsOnOtherMoons.Value = 15;
            Plugin.CreeperRarity.Value = 0;
            try
            {
                var sor = Host.BootShip();
                Call(sor, "Awake");
                // Each of the first three levels must hold every item exactly once, at the weight
                // of 15 set above.
                foreach (var lv in sor.levels.Take(3))
                    Assert.All(McItems.All, d => Assert.Equal(15, Assert.Single(lv.spawnableScrap, s => s.spawnableItem == d.Item).rarity));
                Assert.DoesNotContain(sor.levels[3].spawnableScrap, s => IsOurs(s.spawnableItem));
                // A rarity of 0 leaves no creeper entry at all, rather than an entry at weight 0.
                Assert.DoesNotContain(sor.levels[MoonRegistry.LevelIndex].OutsideEnemies, e => e.enemyType == Plugin.CreeperType);
            }
            finally
            {
                Plugin.ItemsOnOtherMoons.Value = weight;
                Plugin.CreeperRarity.Value = rarity;
            }
        }

        [Fact]
        public void TerminalRoutesToTheMoonAtItsPriceAndShowsItOnce()
        {
            int price = Plugin.RoutePrice.Value;
            Plugin.RoutePrice.Value = 25;
            try
            {
                var sor = Host.BootShip();
                var terminal = Host.StartTerminal(sor);
                // Start runs again here, so the single "overworld" keyword checked at the end
                // shows that a second Start adds nothing twice.
                Call(terminal, "Start");

                var ask = Host.Answer(terminal, "route", "overworld");
                Assert.Equal(25, ask.itemCost);
                Assert.NotNull(Host.Answer(terminal, "route", "minecraft"));
                terminal.LoadNewNode(Host.Option(ask, "confirm"));
                Assert.Equal(MoonRegistry.LevelIndex, sor.currentLevelID);
                // The test expects the terminal to hold 60 credits before the route is confirmed;
                // confirming takes off the 25 set above, leaving 35.
                Assert.Equal(60 - 25, terminal.groupCredits);

                var info = Host.Answer(terminal, "info", "overworld");
                Assert.Equal(MoonRegistry.LevelIndex, info.displayPlanetInfo);
                Assert.StartsWith("64 Overworld\n", info.displayText);
                var moons = terminal.terminalNodes.allKeywords.First(k => k.word == "moons").specialKeywordResult.displayText;
                // The moons list must show the moon on exactly one line, in the same form as the
                // vanilla entries.
                Assert.Single(moons.Split('\n'), l => l == "* Overworld [planetTime]");
                Assert.Single(terminal.terminalNodes.allKeywords, k => k.word == "overworld");
            }
            finally
            {
                Plugin.RoutePrice.Value = price;
            }
        }

        [Fact]
        public void TerminalWithoutTheRouteVerbWarnsAndAddsNothing()
        {
            // This ship is booted only so that the scene exists; the terminal below is built by
            // hand and knows only the "info" keyword.
            Host.BootShip();
            var info = ScriptableObject.CreateInstance<TerminalKeyword>();
            info.word = "info";
            var terminal = new GameObject("Terminal").AddComponent<Terminal>();
            terminal.terminalNodes = ScriptableObject.CreateInstance<TerminalNodesList>();
            terminal.terminalNodes.allKeywords = new[] { info };
            // The count is taken first, so only log lines written during the following frame are
            // searched for the warning.
            int lines = ManualLogSource.Lines.Count;
            Engine.Step();
            Assert.Contains(ManualLogSource.Lines.Skip(lines), l => l.EndsWith("Terminal : mots-clés vanilla introuvables."));
            // The keyword list still holds "info" alone, so nothing was added without the route
            // verb.
            Assert.Single(terminal.terminalNodes.allKeywords);
        }

        /// <summary>A creeper spawned by the host a few metres from the local player, at the origin.</summary>
        static CreeperAI Creeper(float x)
        {
            // The spawn point is x metres along +x from the origin, where the local player stands.
            RoundManager.Instance.SpawnEnemyGameObject(new Vector3(x, 0, 0), 0f, 0, Plugin.CreeperType).TryGet(out var spawned);
            return spawned.GetComponent<CreeperAI>();
        }

        /// <summary>Runs frames until the creeper is in the state; the seconds it took.</summary>
        static float Until(CreeperAI creeper, int state, float max)
        {
            float t = 0f;
            // The test steps at 60 frames a second and stops at max even when the state never
            // comes. With a max of 4 that is about 240 frames, and the returned value is then near
            // 4, outside any range the caller accepts.
            for (; creeper.currentBehaviourStateIndex != state && t < max; t += 1f / 60f) Engine.Step();
            return t;
        }

        [Fact]
        public void CreeperWalksUpHissesAndExplodesOnThePlayer()
        {
            var player = Host.BootShip().localPlayerController;
            var creeper = Creeper(8f);
            // Starting 8 m away, the creeper must reach the fuse within 1 to 2.2 s, and it must
            // stand 1.5 to 2.6 m from the player when it does.
            Assert.InRange(Until(creeper, CreeperAI.Fuse, 4f), 1f, 2.2f);
            Assert.InRange(Vector3.Distance(creeper.transform.position, player.transform.position), 1.5f, 2.6f);
            Assert.Same(Music.Hiss, creeper.creatureVoice.LastOneShot);
            // The fuse then runs 1.5 to 1.75 s before the blast, and the blast must hurt the
            // player.
            Assert.InRange(Until(creeper, CreeperAI.Boom, 3f), 1.5f, 1.75f);
            Assert.True(player.health < 100);
            Engine.Run(1f);
            // One more second after the blast, the creeper's object is gone and compares equal to
            // null.
            Assert.True(creeper == null);
        }

        [Fact]
        public void CreeperKeepsHissingOnAStepBackAndGivesUpBeyondSixAndAHalfMetres()
        {
            var player = Host.BootShip().localPlayerController;
            var creeper = Creeper(2f);
            Until(creeper, CreeperAI.Fuse, 1f);
            // At 5 m, after 0.3 s, the creeper still hisses; at 8 m it is past the 6.5 m in the
            // test name, so it must go back to roaming, go quiet and deal no damage.
            player.TeleportPlayer(creeper.transform.position - new Vector3(5f, 0, 0));
            Engine.Run(0.3f);
            Assert.Equal(CreeperAI.Fuse, creeper.currentBehaviourStateIndex);
            player.TeleportPlayer(creeper.transform.position - new Vector3(8f, 0, 0));
            Engine.Run(0.3f);
            Assert.Equal(CreeperAI.Roam, creeper.currentBehaviourStateIndex);
            Assert.False(creeper.creatureVoice.isPlaying);
            Assert.Equal(100, player.health);
        }

        [Fact]
        public void HitsDelayTheFuseAndThreeKillTheCreeper()
        {
            var player = Host.BootShip().localPlayerController;
            var creeper = Creeper(2f);
            // The test waits 1 s into the fuse before the first hit.
            Until(creeper, CreeperAI.Fuse, 1f);
            Engine.Run(1f);
            creeper.HitEnemy(1, player, true);
            // Without the hit it goes off about 1.6 s into the fuse; the hit takes 0.4 s off.
            Engine.Run(0.8f);
            // The time is 1.0 + 0.8 = 1.8 s into the fuse, past the usual 1.6 but under 1.6 + 0.4
            // = 2.0, so the creeper is still in the fuse.
            Assert.Equal(CreeperAI.Fuse, creeper.currentBehaviourStateIndex);
            creeper.HitEnemy(1, player, true);
            Assert.False(creeper.isEnemyDead);
            creeper.HitEnemy(1, player, true);
            // Only the third hit kills it, and a dead creeper never explodes: two more seconds
            // leave the player at full health.
            Assert.True(creeper.isEnemyDead);
            Engine.Run(2f);
            Assert.Equal(100, player.health);
        }

        [Fact]
        public void MusicDiscPlaysOnUseAndStopsOnTheNextUseOrWhenPocketed()
        {
            var disc = Object.Instantiate(McItems.Find("McMusicDisc").Item.spawnPrefab).GetComponent<GrabbableObject>();
            Engine.Step();
            var audio = disc.GetComponent<AudioSource>();
            // A press (second argument true) starts the disc. The release that follows must not
            // stop it, so it still plays 1 s later. The next press stops it, and a disc pocketed
            // while it plays also stops.
            disc.ItemActivate(true, true);
            Assert.Same(Music.Disc, audio.clip);
            disc.ItemActivate(true, false);
            Engine.Run(1f);
            Assert.True(audio.isPlaying);
            disc.ItemActivate(true, true);
            Assert.False(audio.isPlaying);
            disc.ItemActivate(true, true);
            disc.PocketItem();
            Assert.False(audio.isPlaying);
        }

        [Fact]
        public void PickaxeSwingsWithTheShovelsSoundAndHitsTheCreeperInFront()
        {
            var sor = Host.BootShip();
            var shovel = sor.allItemsList.itemsList.First(i => i.itemName == "Shovel").spawnPrefab.GetComponent<Shovel>();
            // The pickaxe prefab carries the game's Shovel component, so it swings and hits the
            // way the shovel does.
            var pickaxe = Object.Instantiate(McItems.Find("McPickaxe").Item.spawnPrefab).GetComponent<Shovel>();
            pickaxe.playerHeldBy = sor.localPlayerController;
            // The player faces +x, and the creeper spawns 1 m along +x, right in front.
            sor.localPlayerController.transform.rotation = Quaternion.LookRotation(Vector3.right);
            var creeper = Creeper(1f);
            // A swing needs a press and then a release; after it, the pickaxe must have played the
            // shovel's own swing clip.
            pickaxe.ItemActivate(true, true);
            pickaxe.ItemActivate(true, false);
            Assert.Same(shovel.swing, pickaxe.shovelAudio.LastOneShot);
            // A creeper's HP is expected to start at 3, and the pickaxe must take off exactly the
            // shovel's hit force.
            Assert.Equal(3 - shovel.shovelHitForce, creeper.enemyHP);
        }

        [Fact]
        public void TotemInASlotSavesThePlayerOnceButNotFromAbandonment()
        {
            var sor = Host.BootShip();
            var player = sor.localPlayerController;
            GrabbableObject Totem() => Object.Instantiate(McItems.Find("McTotem").Item.spawnPrefab).GetComponent<GrabbableObject>();
            // The totem lies in slot 2, not in the hand: any slot must save the player.
            player.ItemSlots[2] = Totem();
            player.KillPlayer(Vector3.zero, true, CauseOfDeath.Blast);
            Assert.False(player.isPlayerDead);
            // The player is saved at 25 health, the totem is used up, and a tip is shown; with the
            // slot now empty, the second death goes through.
            Assert.Equal(25, player.health);
            Assert.Null(player.ItemSlots[2]);
            Assert.Equal("Totem of undying", HUDManager.Instance.lastTipHeader);
            player.KillPlayer(Vector3.zero, true, CauseOfDeath.Blast);
            Assert.True(player.isPlayerDead);

            var left = Host.MakePlayer(sor);
            left.ItemSlots[0] = Totem();
            // Abandonment kills the player even with a totem in a slot.
            left.KillPlayer(Vector3.zero, true, CauseOfDeath.Abandoned);
            Assert.True(left.isPlayerDead);
        }

        /// <summary>The ship routed to the moon, and landed: the world is built.</summary>
        internal static StartOfRound LandOnMoon()
        {
            var sor = Host.BootShip();
            // The level is changed before landing, so that Land builds the moon and not the ship's
            // current level.
            sor.ChangeLevel(MoonRegistry.LevelIndex);
            Host.Land(sor);
            return sor;
        }
    }

    /// <summary>The moon, landed once for the auto-step and lava tests.</summary>
    public sealed class MoonFixture : IDisposable
    {
        internal readonly StartOfRound Sor;

        public MoonFixture()
        {
            PluginHost.Load();
            // The moon is landed once for the whole MoonJobTests class, and Dispose resets Engine
            // only after all of its tests.
            Sor = JobTests.LandOnMoon();
        }

        public void Dispose() => Engine.Reset();
    }

    /// <summary>Issue 7: jobs 9 and 10, with a fresh local player on the landed moon for each test.</summary>
    public class MoonJobTests : IClassFixture<MoonFixture>, IDisposable
    {
        readonly StartOfRound sor;
        readonly PlayerControllerB player;

        public MoonJobTests(MoonFixture moon)
        {
            sor = moon.Sor;
            // Every test gets its own player, and Dispose destroys it at once so it never meets
            // the next test's player.
            player = Host.MakePlayer(sor);
        }

        public void Dispose() => Object.DestroyImmediate(player.gameObject);

        /// <summary>
        /// Where to stand on open ground to walk +x into a column whose block at foot height and
        /// the two above it match.
        /// </summary>
        static Vector3 Spot(Func<B, B, B, bool> front)
        {
            // The search goes x first, then z, so it always finds the same first spot for a given
            // world. Here x stops at SX - 3 so that x + 1 stays inside the world; y is the cell
            // above the top solid block, and y > 0 keeps only columns whose top solid block has an
            // index of 0 or more. The feet are placed on that top block, and with no match the
            // search throws.
            var w = MoonBuilder.World;
            for (int x = 1; x < VoxelWorld.SX - 2; x++)
                for (int z = 1; z < VoxelWorld.SZ - 1; z++)
                {
                    int y = w.TopSolid(x, z, false) + 1;
                    if (y > 0 && w.Get(x, y, z) == B.Air && front(w.Get(x + 1, y, z), w.Get(x + 1, y + 1, z), w.Get(x + 1, y + 2, z)))
                        return VoxelWorld.StandOn(x, y - 1, z);
                }
            throw new InvalidOperationException("no such spot");
        }

        /// <summary>
        /// The spot is a solid block at foot height, not cactus and not glass, with two free cells
        /// above it: a one-block step with room to stand on it.
        /// </summary>
        static Vector3 StepSpot => Spot((a, b, c) => Blocks.IsSolid(a) && a != B.Cactus && a != B.Glass && b == B.Air && c == B.Air);

        /// <summary>The player stands still at feet, then walks +x for a few frames: whether auto-step lifted them.</summary>
        bool Lifted(Vector3 feet)
        {
            player.TeleportPlayer(feet, true, 90f);
            // The teleport's speed and any step it caused pass first.
            Engine.Run(0.5f);
            // fallValue is cleared after the settling time, so any positive value comes only from
            // the 0.1 s walk forward.
            player.fallValue = 0f;
            player.moveInputVector = Vector2.up;
            Engine.Run(0.1f);
            player.moveInputVector = Vector2.zero;
            return player.fallValue > 0f;
        }

        [Fact]
        public void PlayerWalkingIntoAOneBlockStepIsLifted()
        {
            Assert.True(Lifted(StepSpot));
            // The lift speed must be the square root of 76 × (StepHeight + 0.3); a StepHeight of
            // 1, for example, gives the square root of 98.8, about 9.94.
            Assert.Equal(Mathf.Sqrt(76f * (Plugin.StepHeight.Value + 0.3f)), player.fallValue, 3);
        }

        [Fact]
        public void NoLiftWithStepHeightZeroIntoACactusOrUnderNoRoom()
        {
            // No lift into a cactus, none into a step with a solid block above it, and none at all
            // with StepHeight 0.
            Assert.False(Lifted(Spot((a, b, c) => a == B.Cactus && b == B.Air && c == B.Air)));
            Assert.False(Lifted(Spot((a, b, c) => Blocks.IsSolid(a) && a != B.Cactus && Blocks.IsSolid(b) && c == B.Air)));
            float height = Plugin.StepHeight.Value;
            Plugin.StepHeight.Value = 0f;
            try
            {
                Assert.False(Lifted(StepSpot));
            }
            finally
            {
                Plugin.StepHeight.Value = height;
            }
        }

        [Fact]
        public void LocalPlayerInLavaLosesLavaDamageAtMostEachHalfSecond()
        {
            // The first lava trigger in the scene is used for both players.
            var lava = Object.FindObjectsOfType<LavaTrigger>()[0].transform.position;
            int damage = Plugin.LavaDamage.Value;
            Plugin.LavaDamage.Value = 7;
            try
            {
                player.TeleportPlayer(lava);
                Engine.Run(0.75f);
                // In 0.75 s, hits half a second apart allow two, so health goes from 100 to 100 -
                // 2 × 7 = 86.
                Assert.Equal(100 - 2 * 7, player.health);

                // Another machine's player is left to that machine.
                var other = Host.MakePlayer(sor);
                // The test player is made the local one again and moved out of the lava, so only
                // the other machine's player stands in it.
                GameNetworkManager.Instance.localPlayerController = player;
                player.TeleportPlayer(Vector3.zero);
                other.TeleportPlayer(lava);
                Engine.Run(0.75f);
                Assert.Equal(100, other.health);
                Object.DestroyImmediate(other.gameObject);
            }
            finally
            {
                Plugin.LavaDamage.Value = damage;
            }
        }
    }

    /// <summary>Issue 7: job 11. Each test lands anew, since the ambient piece's first window opens at landing.</summary>
    public class AmbientJobTests : IDisposable
    {
        public AmbientJobTests() => PluginHost.Load();

        public void Dispose() => Engine.Reset();

        // A landed moon's frame costs a few milliseconds, so these minutes run in quarter-second frames.
        static AudioSource Ambient() => Object.FindObjectOfType<AmbientMusic>().GetComponent<AudioSource>();

        [Fact]
        public void AmbientPieceStartsInItsFirstWindowOutsideByDayAndFadesInside()
        {
            var sor = JobTests.LandOnMoon();
            // Nothing plays 19.5 s after landing, but by 60.5 s the ambient piece must have
            // started.
            Engine.Run(19.5f, 0.25f);
            Assert.False(Ambient().isPlaying);
            Engine.Run(41f, 0.25f);
            Assert.True(Ambient().isPlaying);
            Assert.Same(Music.Ambient, Ambient().clip);
            // After going inside, the volume must be between 0.1 and 0.3 after 0.5 s and must
            // reach 0 after 2 s.
            sor.localPlayerController.isInsideFactory = true;
            Engine.Run(0.5f, 0.25f);
            Assert.InRange(Ambient().volume, 0.1f, 0.3f);
            Engine.Run(1.5f, 0.25f);
            Assert.Equal(0f, Ambient().volume);
        }

        [Fact]
        public void AmbientPieceNeverPlaysAtVolumeZeroNorAtNight()
        {
            float volume = Plugin.MusicVolume.Value;
            Plugin.MusicVolume.Value = 0f;
            try
            {
                JobTests.LandOnMoon();
                // At volume 0 the piece never starts, even though 61 s covers the first window.
                Engine.Run(61f, 0.25f);
                Assert.False(Ambient().isPlaying);
                // Night comes first, then the volume: the window is long past.
                TimeOfDay.Instance.globalTime = TimeOfDay.Instance.totalTime * 0.9f;
                Engine.Step();
                Plugin.MusicVolume.Value = volume;
                Engine.Run(1f, 0.25f);
                Assert.False(Ambient().isPlaying);
            }
            finally
            {
                Plugin.MusicVolume.Value = volume;
            }
        }
    }
}
