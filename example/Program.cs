// The start: a console host that plays one round with the plug-in on the stand-in engine, and
// prints what the host sees at each step; with Test.AutoTest on, it plays the host's part of the
// auto-test instead. Settings come from BepInEx/config/sytalio.minecraftmoon.cfg under the working
// folder.
using System;
using System.IO;
using System.Linq;
using Example;
using MinecraftMoon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

Console.WriteLine("== 1. Loader: Plugin added to a GameObject");
Host.LoadPlugin();
// When the auto-test setting is on, the host plays only that part and returns after one report
// line, so none of steps 2 to 6 run.
if (Plugin.AutoTest.Value)
{
    Console.WriteLine("== Auto-test: menu, ship, lever and landing, played until it quits");
    Host.PlayAutoTest();
    // If StartOfRound.Instance is null, the whole ?. chain gives null, which interpolates as an
    // empty string, so the path ends in scene_.txt and File.Exists below simply reports false.
    var dump = Path.Combine(AutoTestDriver.ShotDir, $"scene_{StartOfRound.Instance?.currentLevel.sceneName}.txt");
    Console.WriteLine($"auto-test folder {AutoTestDriver.ShotDir}, quit asked {Engine.QuitRequested}, scene dump written {File.Exists(dump)}");
    return;
}

Console.WriteLine("== 2. Ship: StartOfRound.Awake");
var sor = Host.BootShip();
for (int i = 0; i < sor.levels.Length; i++)
    Console.WriteLine($"level {i}: {sor.levels[i].PlanetName} (scene {sor.levels[i].sceneName}, scrap {sor.levels[i].spawnableScrap.Count}, outside enemies {string.Join(", ", sor.levels[i].OutsideEnemies.Select(e => e.enemyType.enemyName))})");

Console.WriteLine("== 3. Terminal");
var terminal = Host.StartTerminal(sor);
var ask = Host.Answer(terminal, "route", "overworld");
// ask may be null: then ?. skips both displayText and Replace, and only the heading prints.
// Otherwise the [totalCost] placeholder becomes the node's itemCost, so an itemCost of 60 prints
// as $60.
Console.WriteLine("> route overworld\n" + ask?.displayText.Replace("[totalCost]", "$" + ask.itemCost));
Console.WriteLine("> info overworld\n" + Host.Answer(terminal, "info", "overworld")?.displayText);
// First throws when no keyword is named moons, so that keyword must be in the terminal's list.
Console.WriteLine("> moons\n" + terminal.terminalNodes.allKeywords.First(k => k.word == "moons").specialKeywordResult.displayText);

Console.WriteLine("== 4. Confirm: credits " + terminal.groupCredits);
terminal.LoadNewNode(Host.Option(ask, "confirm"));
// Set against the credits printed before the confirm, this shows what loading the confirm node
// spent.
Console.WriteLine($"After the confirm: level {sor.currentLevel.PlanetName} (level {sor.currentLevelID}), credits left {terminal.groupCredits}");

Console.WriteLine("== 5. Landing");
var scene = Host.Land(sor);
var root = GameObject.Find("MinecraftWorld");
Console.WriteLine($"Moon {sor.currentLevel.PlanetName}, scene {scene.name}: world built = {root != null}");
// The world details print only when a root named MinecraftWorld is found. The treasure count below
// runs either way.
if (root != null)
{
    // GetComponentsInChildren skips inactive objects here. Only BoxColliders that are not triggers
    // are counted, so trigger volumes stay out of the blocks' total.
    Console.WriteLine($"chunks {root.transform.Cast<Transform>().Count(t => t.name.StartsWith("Chunk"))}, "
        + $"meshes {root.GetComponentsInChildren<MeshFilter>().Length}, blocks' colliders {root.GetComponentsInChildren<BoxCollider>().Count(b => !b.isTrigger)}, "
        + $"lights {root.GetComponentsInChildren<Light>().Length}, torches {root.GetComponentsInChildren<Transform>().Count(t => t.name == "Torch")}");
    // A PortalHum child with an AudioSource must exist, because the results of the chained Find
    // and GetComponent are used with no null check.
    Console.WriteLine("on the world's root: " + string.Join(", ", root.GetComponents<MonoBehaviour>().Select(c => c.GetType().Name))
        + $"; lava triggers {root.transform.Cast<Transform>().Count(t => t.name == "Lava")}, water zones {Object.FindObjectsOfType<QuicksandTrigger>().Count(q => q.isWater)}"
        + $", portal hum playing {root.transform.Find("PortalHum").GetComponent<AudioSource>().isPlaying}");
    // Likewise, an active NavMeshSurface and an active object named OutsideAINode0 must be in the
    // scene.
    Console.WriteLine($"template terrain shown {GameObject.Find("Terrain") != null}, outside navmesh rebuilt "
        + $"{Object.FindObjectOfType<Unity.AI.Navigation.NavMeshSurface>().navMeshData != null}, AI node 0 at {GameObject.Find("OutsideAINode0").transform.position}");
    foreach (var e in Object.FindObjectsOfType<EntranceTeleport>().Where(e => e.isEntranceToBuilding))
        Console.WriteLine($"entrance {e.entranceId} at {e.transform.position}, point {e.entrancePoint.position}");
}
var treasures = Object.FindObjectsOfType<GrabbableObject>();
Console.WriteLine($"treasures spawned {treasures.Length}: " + string.Join(", ", treasures.Select(g => $"{g.itemProperties.itemName} ${g.scrapValue}")));

Console.WriteLine("== 6. Ten seconds outside, then the ship leaves");
Engine.Run(10f);
var me = sor.localPlayerController;
Console.WriteLine($"player at {me.transform.position}, health {me.health}, dead {me.isPlayerDead}");
SceneManager.UnloadSceneAsync(scene);
// GameObject.Find sees only active objects that are not destroyed, so this reports whether
// unloading the scene removed the world root.
Console.WriteLine($"scene unloaded: world left = {GameObject.Find("MinecraftWorld") != null}");
