// The host's part, on the stand-in engine of stubs/: what the loader and the game do around the
// plug-in (load it, boot the ship, start the terminal, land on a moon). The example and the tests
// both run the plug-in through it.
using System.Linq;
using GameNetcodeStuff;
using MinecraftMoon;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example;

public static class Host
{
    static Plugin plugin;

    /// <summary>Loads the plug-in as the loader does: a kept GameObject with Plugin added, once.</summary>
    public static Plugin LoadPlugin()
    {
        if (plugin != null) return plugin;
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        return plugin = manager.AddComponent<Plugin>();
    }

    /// <summary>
    /// The ship: a RoundManager with its dungeon flows, a TimeOfDay, a HUD, a few vanilla levels,
    /// an items list, a local player, then StartOfRound's Awake.
    /// </summary>
    public static StartOfRound BootShip()
    {
        var goldBar = Item("Gold bar", null);
        var shovel = Item("Shovel", new GameObject("ShovelPrefab"));
        shovel.isScrap = false;
        shovel.spawnPrefab.SetActive(false);
        var s = shovel.spawnPrefab.AddComponent<Shovel>();
        s.shovelHitForce = 1;
        s.swing = AudioClip.Create("ShovelSwing", 100, 1, 22050, false);

        var rm = Inactive<RoundManager>("RoundManager");
        rm.dungeonFlowTypes = new[] { "Level1Flow", "Level2Flow", "Level3Flow" }
            .Select(n => new IndoorMapType { dungeonFlow = Named<DunGen.DungeonFlow>(n) }).ToArray();
        rm.gameObject.SetActive(true);
        new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
        new GameObject("HUDManager").AddComponent<HUDManager>();

        var puma = Enemy("Puma", true);
        var sor = Inactive<StartOfRound>("StartOfRound");
        sor.levels = new[]
        {
            Level(0, "41 Experimentation", "Level1Experimentation", goldBar, Enemy("Blob", false)),
            Level(1, "56 Vow", "Level3Vow", goldBar, Enemy("Bracken", false), puma, Enemy("Dog", false)),
            Level(2, "61 March", "Level4March", goldBar, Enemy("Thumper", false), Enemy("Dog", false)),
            Level(3, "71 Gordion", "CompanyBuilding", null, null),
        };
        sor.levels[0].planetPrefab = Planet();
        sor.allItemsList = Named<AllItemsList>("AllItemsList");
        sor.allItemsList.itemsList.AddRange(new[] { goldBar, shovel });
        sor.shipLandingPosition = new GameObject("ShipLandingSpot").transform;
        sor.shipLandingPosition.position = new Vector3(2, -4.75f, -14);
        sor.inShipPhase = true;
        MakePlayer(sor);
        sor.gameObject.SetActive(true);
        sor.ChangeLevel(0);
        return sor;
    }

    /// <summary>The terminal with the vanilla verbs route, info and moons, then its Start.</summary>
    public static Terminal StartTerminal(StartOfRound sor)
    {
        var route = Keyword("route", true);
        var info = Keyword("info", true);
        var moons = Keyword("moons", false);
        var confirm = Keyword("confirm", false);
        var deny = Keyword("deny", false);
        moons.specialKeywordResult = Node("Welcome to the exomoons catalogue.\n\n"
            + string.Concat(sor.levels.Take(3).Select(l => "* " + l.PlanetName.Split(' ')[1] + " [planetTime]\n")) + "\n", -1, -1);
        var words = sor.levels.Take(3).Select(l => Keyword(l.PlanetName.Split(' ')[1].ToLower(), false)).ToArray();
        route.compatibleNouns = words.Select((w, i) =>
        {
            var ask = Node("The cost to route to " + sor.levels[i].PlanetName + " is [totalCost].\n\nPlease CONFIRM or DENY.\n\n", -2, i);
            ask.terminalOptions = new[]
            {
                new CompatibleNoun(confirm, Node("Routing autopilot to " + sor.levels[i].PlanetName + ".\n", i, i)),
                new CompatibleNoun(deny, Node("You have cancelled the order.\n", -1, -1)),
            };
            return new CompatibleNoun(w, ask);
        }).ToArray();
        info.compatibleNouns = words.Select((w, i) => new CompatibleNoun(w, Node(sor.levels[i].PlanetName + "\n----------------------\n", -1, i))).ToArray();

        var terminal = Inactive<Terminal>("Terminal");
        terminal.terminalNodes = Named<TerminalNodesList>("TerminalNodesList");
        terminal.terminalNodes.allKeywords = new[] { route, info, moons, confirm, deny }.Concat(words).ToArray();
        terminal.moonsCatalogueList = sor.levels.Take(3).ToArray();
        terminal.groupCredits = 60;
        terminal.gameObject.SetActive(true);
        Engine.Step();
        return terminal;
    }

    /// <summary>What the terminal answers to "verb noun", as its parser finds it.</summary>
    public static TerminalNode Answer(Terminal terminal, string verb, string noun)
        => terminal.terminalNodes.allKeywords.First(k => k.word == verb).compatibleNouns.FirstOrDefault(c => c.noun.word == noun)?.result;

    /// <summary>The node that a confirm or deny leads to.</summary>
    public static TerminalNode Option(TerminalNode node, string word) => node.terminalOptions.First(o => o.noun.word == word).result;

    /// <summary>
    /// Lands on the current level: loads its scene, which holds what the template scene gives
    /// (entrances with their points, outside AI nodes, the outside navmesh, a terrain), then the
    /// host's scrap spawning.
    /// </summary>
    public static Scene Land(StartOfRound sor)
    {
        var scene = Engine.LoadScene(sor.currentLevel.sceneName, () =>
        {
            Entrance(0, true, new Vector3(-30, 0, 20));
            Entrance(0, false, new Vector3(0, -200, 0));
            Entrance(1, true, new Vector3(40, 0, -40));
            Entrance(1, false, new Vector3(30, -200, 0));
            for (int i = 0; i < 8; i++)
                new GameObject("OutsideAINode" + i) { tag = "OutsideAINode" }.transform.position = new Vector3(-60 + i * 16, 3, 30 - i * 9);
            var nav = new GameObject("OutsideNavMesh") { tag = "OutsideLevelNavMesh" };
            nav.AddComponent<NavMeshSurface>();
            new GameObject("Terrain").AddComponent<Terrain>();
        });
        sor.shipHasLanded = true;
        sor.inShipPhase = false;
        sor.localPlayerController.TeleportPlayer(sor.shipLandingPosition.position + new Vector3(4, 0, 0));
        RoundManager.Instance.SpawnScrapInLevel();
        return scene;
    }

    /// <summary>
    /// The host's part around the auto-test: the network manager and the main menu; once the
    /// lobby is named, the ship boots with the local player loaded and a lever; once the lever is
    /// pulled, the ship lands and the dungeon counts as generated. Frames run until
    /// Application.Quit, or for at most the given game time.
    /// </summary>
    public static void PlayAutoTest(float seconds = 300f)
    {
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        var menu = new GameObject("MenuContainer").AddComponent<MenuManager>();
        menu.lobbyNameInputField = new MenuInputField();
        StartOfRound sor = null;
        StartMatchLever lever = null;
        for (float t = 0; t < seconds && !Engine.QuitRequested; t += 1f / 60f)
        {
            Engine.Step();
            if (sor == null && menu.lobbyNameInputField.text != null)
            {
                Object.Destroy(menu.gameObject);
                sor = BootShip();
                sor.fullyLoadedPlayers.Add(0);
                lever = new GameObject("StartGameLever").AddComponent<StartMatchLever>();
                lever.transform.SetParent(sor.transform, false);
            }
            else if (lever != null && lever.leverHasBeenPulled && !sor.shipHasLanded)
            {
                Land(sor);
                RoundManager.Instance.dungeonCompletedGenerating = true;
            }
        }
    }

    /// <summary>A player tagged "Player" with a controller and a camera, made the local one.</summary>
    public static PlayerControllerB MakePlayer(StartOfRound sor)
    {
        var go = new GameObject("Player") { tag = "Player" };
        go.AddComponent<CharacterController>();
        var p = go.AddComponent<PlayerControllerB>();
        p.thisController = go.GetComponent<CharacterController>();
        p.thisPlayerBody = go.transform;
        p.playerUsername = "Player #0";
        var cam = new GameObject("Camera");
        cam.transform.SetParent(go.transform, false);
        cam.transform.localPosition = new Vector3(0, 1.6f, 0);
        p.gameplayCamera = cam.AddComponent<Camera>();
        sor.allPlayerScripts = new[] { p };
        sor.localPlayerController = p;
        if (GameNetworkManager.Instance == null) new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        GameNetworkManager.Instance.localPlayerController = p;
        return p;
    }

    static T Inactive<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static T Named<T>(string name) where T : ScriptableObject
    {
        var o = ScriptableObject.CreateInstance<T>();
        o.name = name;
        return o;
    }

    static Item Item(string name, GameObject prefab)
    {
        var item = Named<Item>(name);
        item.itemName = name;
        item.isScrap = true;
        item.minValue = 40;
        item.maxValue = 90;
        item.spawnPrefab = prefab;
        item.grabSFX = AudioClip.Create(name + "Grab", 100, 1, 22050, false);
        return item;
    }

    static EnemyType Enemy(string name, bool puma)
    {
        var type = Named<EnemyType>(name);
        type.enemyName = name;
        type.enemyPrefab = new GameObject(name + "Prefab");
        type.enemyPrefab.SetActive(false);
        if (puma) type.enemyPrefab.AddComponent<PumaAI>();
        return type;
    }

    static SelectableLevel Level(int id, string planet, string scene, Item scrap, EnemyType inside, params EnemyType[] outside)
    {
        var level = Named<SelectableLevel>(scene);
        level.levelID = id;
        level.PlanetName = planet;
        level.sceneName = scene;
        level.spawnEnemiesAndScrap = true;
        if (scrap != null) level.spawnableScrap.Add(new SpawnableItemWithRarity(scrap, 20 + id * 10));
        if (inside != null) level.Enemies.Add(new SpawnableEnemyWithRarity(inside, 30));
        level.OutsideEnemies.AddRange(outside.Select(e => new SpawnableEnemyWithRarity(e, 20)));
        return level;
    }

    /// <summary>A planet with a body and a smaller platform, as the map screen shows it.</summary>
    static GameObject Planet()
    {
        var planet = new GameObject("Planet");
        planet.SetActive(false);
        var mesh = new Mesh { name = "PlanetMesh", vertices = new[] { Vector3.one * -5f, Vector3.one * 5f } };
        mesh.RecalculateBounds();
        planet.AddComponent<MeshFilter>().sharedMesh = mesh;
        planet.AddComponent<MeshRenderer>();
        var platform = new GameObject("Platform");
        platform.transform.SetParent(planet.transform, false);
        platform.transform.localScale = Vector3.one * 0.5f;
        platform.AddComponent<MeshFilter>().sharedMesh = mesh;
        platform.AddComponent<MeshRenderer>();
        return planet;
    }

    static TerminalKeyword Keyword(string word, bool verb)
    {
        var k = Named<TerminalKeyword>(word);
        k.word = word;
        k.isVerb = verb;
        return k;
    }

    static TerminalNode Node(string text, int reroute, int planet)
    {
        var n = Named<TerminalNode>("node");
        n.displayText = text;
        n.buyRerouteToMoon = reroute;
        n.displayPlanetInfo = planet;
        return n;
    }

    static void Entrance(int id, bool outside, Vector3 pos)
    {
        var go = new GameObject(outside ? "EntranceTeleport" + id : "EntranceTeleport" + id + "B");
        go.transform.position = pos;
        var e = go.AddComponent<EntranceTeleport>();
        e.entranceId = id;
        e.isEntranceToBuilding = outside;
        e.entrancePoint = new GameObject("entrancePoint").transform;
        e.entrancePoint.SetParent(go.transform, false);
        e.entrancePoint.localPosition = Vector3.forward * 2f;
    }
}
