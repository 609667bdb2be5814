/*
 * Entry point of the BepInEx plugin. Awake binds every config entry, registers the items and the
 * creeper enemy type, applies all Harmony patches in the assembly, and hooks scene load and unload
 * to MoonBuilder. The Patches postfixes then run after the game's own methods: StartOfRound.Awake
 * adds the moon and edits its scrap and enemy lists, SpawnScrapInLevel adds treasures, and
 * Terminal.Start registers the route. Each postfix catches and logs its own exceptions, so an
 * error is logged instead of propagating into the patched game method.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using DunGen;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLib.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace MinecraftMoon;

[BepInPlugin(Guid, Name, Version)]
[BepInDependency("evaisa.lethallib")]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "sytalio.minecraftmoon";
    public const string Name = "MinecraftMoon";
    public const string Version = "1.0.0";

    /// <summary>
    /// Set at the start of Awake; the null! initialisers only silence nullable warnings, so reading
    /// these before Awake gives null.
    /// </summary>
    internal static ManualLogSource Log = null!;
    internal static Plugin Instance = null!;

    /// <summary>
    /// Assigned in Awake and read through Value by other classes when they are used, so they always
    /// see the entry's current value.
    /// </summary>
    internal static ConfigEntry<int> RoutePrice = null!;
    internal static ConfigEntry<int> WorldSeed = null!;
    internal static ConfigEntry<float> SkyExposure = null!;
    internal static ConfigEntry<float> FogDistance = null!;
    internal static ConfigEntry<float> CloudGlow = null!;
    internal static ConfigEntry<float> EmissiveIntensity = null!;
    internal static ConfigEntry<float> LightIntensity = null!;
    internal static ConfigEntry<int> LavaDamage = null!;
    internal static ConfigEntry<float> StepHeight = null!;
    internal static ConfigEntry<float> MusicVolume = null!;

    internal static ConfigEntry<int> CreeperRarity = null!, CreeperMaxCount = null!;
    internal static ConfigEntry<float> CreeperSpeed = null!, CreeperKillRange = null!;
    internal static ConfigEntry<int> ItemsOnOtherMoons = null!;
    internal static ConfigEntry<bool> Treasures = null!;
    /// <summary>
    /// Filled by CreeperAI.Create in Awake, then added to the moon's outside enemy list by the
    /// StartOfRound postfix.
    /// </summary>
    internal static EnemyType CreeperType = null!;

    internal static ConfigEntry<bool> DebugLogs = null!;
    internal static ConfigEntry<bool> AutoTest = null!;
    internal static ConfigEntry<int> AutoTestLevel = null!;
    internal static ConfigEntry<bool> DumpScene = null!;
    internal static ConfigEntry<bool> AutoTestQuick = null!;
    internal static ConfigEntry<bool> AutoTestClearWeather = null!;

    private void Awake()
    {
        Log = Logger;
        Instance = this;

        RoutePrice = Config.Bind("Lune", "RoutePrice", 0, "Prix du trajet vers 64 Overworld (crédits).");
        WorldSeed = Config.Bind("Lune", "WorldSeed", 6464, "Graine du monde. TOUS LES JOUEURS doivent avoir la même valeur.");
        StepHeight = Config.Bind("Lune", "StepHeight", 1.05f, "Hauteur de marche que le joueur monte tout seul dehors (1 bloc = 1 m). Mettre 0,4 pour le comportement vanilla.");
        LavaDamage = Config.Bind("Lune", "LavaDamage", 20, "Dégâts de la lave toutes les 0,5 s.");
        SkyExposure = Config.Bind("Visuel", "SkyExposure", 1.0f, "Luminosité du ciel bleu (exposition, en EV).");
        FogDistance = Config.Bind("Visuel", "FogDistance", 420f, "Distance moyenne du brouillard (m). Plus grand = air plus clair.");
        CloudGlow = Config.Bind("Visuel", "CloudGlow", 1.0f, "Luminosité propre des nuages.");
        EmissiveIntensity = Config.Bind("Visuel", "EmissiveIntensity", 2.0f, "Luminosité des blocs lumineux (pierre lumineuse, lave, portail, torches).");
        LightIntensity = Config.Bind("Visuel", "LightIntensity", 1.0f, "Multiplicateur de la lumière des torches et lampes.");
        MusicVolume = Config.Bind("Visuel", "MusicVolume", 0.35f, "Volume de la musique de piano qui joue parfois dehors, le jour (0 = jamais).");

        CreeperRarity = Config.Bind("Creeper", "Rarity", 70, "Poids d'apparition des creepers dehors sur 64 Overworld (0 = aucun).");
        CreeperMaxCount = Config.Bind("Creeper", "MaxCount", 5, "Nombre maximum de creepers en même temps.");
        CreeperSpeed = Config.Bind("Creeper", "Speed", 3.8f, "Vitesse (un joueur qui marche va à ~4,6, qui court à ~7).");
        CreeperKillRange = Config.Bind("Creeper", "KillRange", 2.6f, "Rayon mortel de l'explosion (m). Les dégâts vont jusqu'à 2,2 fois plus loin.");

        ItemsOnOtherMoons = Config.Bind("Objets", "RarityOnOtherMoons", 0, "Poids d'apparition des objets Minecraft sur les autres lunes (0 = seulement sur 64 Overworld).");
        Treasures = Config.Bind("Objets", "ChestTreasures", true, "Des trésors Minecraft sont posés sur les coffres du monde (village, pyramide, grotte, mine, portail).");

        DebugLogs = Config.Bind("Test", "DebugLogs", false, "Écrit des informations de mise au point dans le log.");
        AutoTest = Config.Bind("Test", "AutoTest", false, "Développeur : lance tout seul une partie LAN, va sur la lune, prend des captures dans BepInEx/config/MinecraftMoon/autotest puis quitte le jeu.");
        AutoTestLevel = Config.Bind("Test", "AutoTestLevel", -1, "Développeur : index de la lune visitée par l'auto-test (-1 = Overworld).");
        AutoTestClearWeather = Config.Bind("Test", "AutoTestClearWeather", false, "Développeur : l'auto-test force un temps clair.");
        AutoTestQuick = Config.Bind("Test", "AutoTestQuick", false, "Développeur : l'auto-test saute les captures de paysage.");
        DumpScene = Config.Bind("Test", "DumpScene", false, "Développeur : écrit la hiérarchie de la scène de la lune dans le dossier de l'auto-test.");

        // Items and the creeper type are created before PatchAll, so any patched
        // StartOfRound.Awake already finds CreeperType set.
        Items.McItems.Register();
        CreeperType = CreeperAI.Create();
        new Harmony(Guid).PatchAll();

        // Scene building is driven entirely by these two callbacks, which fire for every scene
        // load and unload.
        SceneManager.sceneLoaded += MoonBuilder.OnSceneLoaded;
        SceneManager.sceneUnloaded += MoonBuilder.OnSceneUnloaded;

        if (AutoTest.Value)
        {
            // Hidden and marked DontDestroyOnLoad so the driver survives every scene change during
            // the test run.
            var host = new GameObject("MinecraftMoonAutoTest") { hideFlags = HideFlags.HideAndDontSave };
            Object.DontDestroyOnLoad(host);
            host.AddComponent<AutoTestDriver>();
        }

        Log.LogInfo(Name + " " + Version + " chargé. Tapez « route overworld » dans le terminal.");
    }
}

[HarmonyPatch]
internal static class Patches
{
    [HarmonyPatch(typeof(StartOfRound), "Awake"), HarmonyPostfix]
    private static void StartOfRoundAwake(StartOfRound __instance)
    {
        try
        {
            // Register must come first, because every following line reads MoonRegistry.Level.
            MoonRegistry.Register(__instance);
            Items.McItems.CompleteFromVanilla(__instance);
            Items.McItems.AddToLevel(MoonRegistry.Level);
            // With a weight above zero, each item is copied into every other level that spawns
            // scrap, except the one with levelID 3. The Exists check keeps a second run of Awake
            // from adding duplicates.
            if (Plugin.ItemsOnOtherMoons.Value > 0)
                foreach (var lv in __instance.levels)
                    if (lv != MoonRegistry.Level && lv.spawnEnemiesAndScrap && lv.levelID != 3)
                        foreach (var def in Items.McItems.All)
                            if (!lv.spawnableScrap.Exists(s => s.spawnableItem == def.Item))
                                lv.spawnableScrap.Add(new SpawnableItemWithRarity(def.Item, Plugin.ItemsOnOtherMoons.Value));

            // Puma : remplacé par le creeper.
            var outside = MoonRegistry.Level.OutsideEnemies;
            // Drops entries with a missing type or prefab, and any entry whose prefab has a PumaAI
            // component.
            outside.RemoveAll(e => e.enemyType == null || e.enemyType.enemyPrefab == null || e.enemyType.enemyPrefab.GetComponent<PumaAI>() != null);
            // Removing an existing creeper entry first means repeated runs leave at most one. With
            // Rarity 0 none is added, so no creeper can spawn outside on this moon.
            outside.RemoveAll(e => e.enemyType == Plugin.CreeperType);
            if (Plugin.CreeperRarity.Value > 0) outside.Add(new SpawnableEnemyWithRarity(Plugin.CreeperType, Plugin.CreeperRarity.Value));
        }
        catch (Exception e) { Plugin.Log.LogError("Ajout de la lune impossible : " + e); }
    }

    [HarmonyPatch(typeof(RoundManager), "SpawnScrapInLevel"), HarmonyPostfix]
    private static void SpawnScrap(RoundManager __instance)
    {
        try
        {
            // Treasures are placed after the vanilla scrap, and only on this moon with the option
            // on.
            if (MoonBuilder.IsOurLevel && Plugin.Treasures.Value)
                MoonBuilder.SpawnTreasures(__instance);
        }
        catch (Exception e) { Plugin.Log.LogError("Trésors : " + e); }
    }

    [HarmonyPatch(typeof(Terminal), "Start"), HarmonyPostfix]
    private static void TerminalStart(Terminal __instance)
    {
        try { MoonRegistry.RegisterTerminal(__instance); }
        catch (Exception e) { Plugin.Log.LogError("Terminal : " + e); }
    }
}
