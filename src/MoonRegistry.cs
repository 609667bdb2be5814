/*
 * Adds a cloned SelectableLevel to StartOfRound.levels as a new moon, then hooks it into the
 * terminal so it can be routed to and looked up. Register must run first, because it sets Level
 * and LevelIndex; RegisterTerminal returns early while Level is null and points its new nodes at
 * LevelIndex. Register reuses an entry already found under the planet name. Otherwise it builds
 * Level once from a template level, with enemy tables from Vow and March, merged loot, weighted
 * interiors and a cube planet prefab, and appends it. RegisterTerminal adds the moon to the
 * catalogue and to the "moons" text, and gives each new keyword a route node and an info node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinecraftMoon.World;
using UnityEngine;

namespace MinecraftMoon
{
    /// <summary>Enregistrement de la lune dans StartOfRound.levels (avec terminal et carte).</summary>
    internal static class MoonRegistry
    {
        /// <summary>
        /// The name is the moon's identity: Register looks for an existing level with this exact
        /// name before building one.
        /// </summary>
        public const string PlanetName = "64 Overworld";

        /// <summary>
        /// Stays -1 until Register runs. After that it is the level's position in sor.levels, and
        /// the terminal nodes reuse it as levelID, buyRerouteToMoon and displayPlanetInfo.
        /// </summary>
        internal static int LevelIndex = -1;
        internal static SelectableLevel Level;
        /// <summary>
        /// Built once by PlanetPrefab and returned on every later call.
        /// </summary>
        static GameObject planetTemplate;

        const string Description =
            "POPULATION: Villagers (hmm...)\n" +
            "CONDITIONS: Everything here is made of perfect one-meter cubes. The sun is square. Sand refuses to fall.\n" +
            "FAUNA: Unclear. Crew members report a faint hissing sound right before they stop reporting.";

        /// <summary>Ajoute la lune à la liste des niveaux.</summary>
        public static void Register(StartOfRound sor)
        {
            // Déjà enregistrée (ex. session d'une partie rejointe) : réutiliser l'entrée existante.
            if (sor.levels.Any(l => l != null && l.PlanetName == PlanetName))
            {
                // The Any check above guarantees a match, so the index is valid. Level is
                // repointed at the entry already in the array, so terminal nodes target that
                // object.
                LevelIndex = Array.FindIndex(sor.levels, l => l.PlanetName == PlanetName);
                Level = sor.levels[LevelIndex];
                return;
            }

            // Uses the Experimentation level as the template when it is present, otherwise the
            // first level in the array.
            var template = sor.levels.FirstOrDefault(l => l.sceneName == "Level1Experimentation") ?? sor.levels[0];
            // Level is static, so a later call on a levels array without the moon skips the
            // rebuild. It re-appends the same object under a fresh index.
            if (Level == null)
            {
                Level = UnityEngine.Object.Instantiate(template);
                Level.name = "MinecraftLevel";
                // HideAndDontSave keeps the cloned ScriptableObject hidden and out of Unity's
                // unused-asset unloading, so it outlives scene changes.
                Level.hideFlags |= HideFlags.HideAndDontSave;

                Level.PlanetName = PlanetName;
                Level.LevelDescription = Description;
                Level.riskLevel = "B";
                Level.videoReel = null;
                Level.timeToArrive = 1.5f;
                Level.DaySpeedMultiplier = 1.0f;
                Level.planetHasTime = true;
                Level.spawnEnemiesAndScrap = true;
                Level.overrideWeather = false;
                Level.lockedForDemo = false;
                Level.levelIncludesSnowFootprints = false;
                Level.canSpawnMold = true;

                // Aucun objet extérieur du modèle.
                Level.spawnableOutsideObjects = Array.Empty<SpawnableOutsideObjectWithRarity>();

                // Météos possibles : pluie, orage, brouillard, éclipse.
                Level.randomWeathers = new[]
                {
                    new RandomWeatherWithVariables { weatherType = LevelWeatherType.Rainy, weatherVariable = 0, weatherVariable2 = 0 },
                    new RandomWeatherWithVariables { weatherType = LevelWeatherType.Stormy, weatherVariable = 0, weatherVariable2 = 0 },
                    new RandomWeatherWithVariables { weatherType = LevelWeatherType.Foggy, weatherVariable = 3, weatherVariable2 = 10 },
                    new RandomWeatherWithVariables { weatherType = LevelWeatherType.Eclipsed, weatherVariable = 0, weatherVariable2 = 0 },
                };

                // Scales the size of the generated interior relative to the vanilla setting.
                Level.factorySizeMultiplier = 1.2f;

                // Butin généreux (13 à 20 objets, 450 à 900 de valeur totale).
                Level.minScrap = 13;
                Level.maxScrap = 20;
                Level.minTotalScrapValue = 450;
                Level.maxTotalScrapValue = 900;
                // Caps on the combined power of spawned enemies for the inside, outside and
                // daytime spawn pools.
                Level.maxEnemyPowerCount = 9;
                Level.maxOutsideEnemyPowerCount = 8;
                Level.maxDaytimeEnemyPowerCount = 18;

                // Faune : intérieur de March, extérieur et jour de Vow (tables clonées).
                var vow = sor.levels.FirstOrDefault(l => l.sceneName == "Level3Vow") ?? template;
                // When a source moon's scene is not found, the template level supplies that moon's
                // tables instead.
                var march = sor.levels.FirstOrDefault(l => l.sceneName == "Level4March") ?? template;
                // Clone builds new SpawnableEnemyWithRarity entries, so the rarity objects in this
                // level are separate from the Vow and March ones.
                Level.Enemies = Clone(march.Enemies);
                Level.OutsideEnemies = Clone(vow.OutsideEnemies);
                Level.DaytimeEnemies = Clone(vow.DaytimeEnemies);
                Level.enemySpawnChanceThroughoutDay = vow.enemySpawnChanceThroughoutDay;
                Level.outsideEnemySpawnChanceThroughDay = vow.outsideEnemySpawnChanceThroughDay;
                Level.daytimeEnemySpawnChanceThroughDay = vow.daytimeEnemySpawnChanceThroughDay;

                // Loot vanilla des deux lunes (Vow + March), dédupliqué par objet (rareté la plus haute).
                var loot = new Dictionary<Item, int>();
                // Vow entries are read first, then March entries. Null items are skipped.
                foreach (var src in vow.spawnableScrap.Concat(march.spawnableScrap))
                {
                    if (src.spawnableItem == null) continue;
                    // Keeps the highest rarity per item. For example, an item at 20 in Vow and 35
                    // in March ends up at 35; an item found only once keeps its own rarity.
                    loot[src.spawnableItem] = Mathf.Max(loot.TryGetValue(src.spawnableItem, out var rarity) ? rarity : 0,
                        src.rarity);
                }
                // Wraps each merged pair in a new SpawnableItemWithRarity.
                Level.spawnableScrap = loot.Select(kv => new SpawnableItemWithRarity(kv.Key, kv.Value)).ToList();
                // These two are assigned by reference, so this level shares March's map-object and
                // hazard arrays.
                Level.spawnableMapObjects = march.spawnableMapObjects;
                Level.indoorMapHazards = march.indoorMapHazards;

                // Intérieur : mine dominante, intérieur vanilla rare.
                Level.dungeonFlowTypes = DungeonFlows(template);
                // The cube planet is built only once and then shared through planetTemplate.
                Level.planetPrefab = PlanetPrefab(template.planetPrefab);
            }

            // Rebuilds the array with the moon appended. The index equals the old count, so with
            // 13 levels the moon gets index 13, and levelID matches it.
            var list = sor.levels.ToList();
            LevelIndex = list.Count;
            Level.levelID = LevelIndex;
            list.Add(Level);
            sor.levels = list.ToArray();
            Plugin.Log.LogInfo($"Lune {PlanetName} ajoutée (index {LevelIndex}).");
        }

        /// <summary>
        /// Copies only the enemy type and rarity into fresh entries; an empty list gives an empty
        /// list.
        /// </summary>
        static List<SpawnableEnemyWithRarity> Clone(List<SpawnableEnemyWithRarity> src)
            => src.Select(e => new SpawnableEnemyWithRarity(e.enemyType, e.rarity)).ToList();

        /// <summary>
        /// Intérieur « mine » (flow dont le nom contient Level3) en dominant (poids 300) ; l'intérieur 0 (poids 60)
        /// reste rare. À défaut de mine, les intérieurs du modèle.
        /// </summary>
        static IntWithRarity[] DungeonFlows(SelectableLevel template)
        {
            // Looks up a RoundManager in the loaded scene. Without one, or without flows, no mine
            // is found and the template's interiors are used.
            var rm = UnityEngine.Object.FindObjectOfType<RoundManager>();
            int mine = -1, vanilla = 0;
            if (rm != null && rm.dungeonFlowTypes != null)
            {
                for (int i = 0; i < rm.dungeonFlowTypes.Length; i++)
                {
                    // Null flows get an empty name, so logging and matching still work for every
                    // slot.
                    string name = rm.dungeonFlowTypes[i]?.dungeonFlow?.name ?? "";
                    Plugin.Log.LogInfo($"Intérieur {i} : {name}");
                    // The last flow whose name contains "Level3" wins if several match.
                    if (name.Contains("Level3")) mine = i;
                }
            }
            if (mine < 0) return template.dungeonFlowTypes;

            // With the mine at index 4, the weights are 300 for interior 4 and 60 for interior 0,
            // so the mine gets 300/360, about 83% of the draws. If the mine is index 0, both
            // entries name the same interior.
            return new[] { new IntWithRarity(mine, 300, null), new IntWithRarity(vanilla, 60, null) };
        }

        /// <summary>
        /// Corps de planète « cube » : copie du prefab d'origine dont chaque maillage devient un cube texturé
        /// (herbe et terre), la plateforme en bûche.
        /// </summary>
        static GameObject PlanetPrefab(GameObject original)
        {
            if (planetTemplate != null) return planetTemplate;

            // The holder is inactive and marked DontDestroyOnLoad, so the instantiated copy under
            // it stays inactive and survives scene loads.
            var holder = new GameObject("MinecraftPlanetHolder");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            planetTemplate = UnityEngine.Object.Instantiate(original, holder.transform);
            planetTemplate.name = "MinecraftPlanet";

            foreach (var mf in planetTemplate.GetComponentsInChildren<MeshFilter>(true))
            {
                var mr = mf.GetComponent<MeshRenderer>();
                if (mf.sharedMesh == null || mr == null) continue;

                var b = mf.sharedMesh.bounds;
                // Cube side is 2r, from the mesh's largest half-extent times 0.78. Extents of (1,
                // 0.5, 1) give r = 0.78, so the cube side is 1.56, centred on the old bounds
                // centre.
                float r = Mathf.Max(b.extents.x, b.extents.y, b.extents.z) * 0.78f;
                // A child transform (not the root) with x scale below 1 counts as the platform and
                // gets log faces; everything else gets grass, dirt and grass-side faces.
                bool platform = mf.transform != planetTemplate.transform && mf.transform.localScale.x < 1f;
                mf.sharedMesh = platform
                    ? Decorations.Box(Vector3.one * r * 2f, T.SpruceLog, b.center)
                    : Decorations.Box(Vector3.one * r * 2f, T.GrassTop, T.Dirt, T.GrassSide, b.center);
                // Platform meshes use the emissive material and the body uses the planet material.
                mr.sharedMaterial = platform ? MatLib.Emissive : MatLib.Planet;
            }

            return planetTemplate;
        }

        /// <summary>
        /// Terminal : ajoute la lune au catalogue et à la liste « moons », et les mots « overworld » / « minecraft »
        /// pour les commandes route et info.
        /// </summary>
        public static void RegisterTerminal(Terminal terminal)
        {
            // Does nothing until Register has built Level or if the terminal has no node set.
            if (Level == null || terminal?.terminalNodes == null) return;

            var nodes = terminal.terminalNodes;
            var vRoute = nodes.allKeywords.FirstOrDefault(k => k.word == "route");
            var vInfo = nodes.allKeywords.FirstOrDefault(k => k.word == "info");
            // "route" and "info" are required; "moons" is optional and only controls the list text
            // edit.
            var vMoons = nodes.allKeywords.FirstOrDefault(k => k.word == "moons");
            if (vRoute == null || vInfo == null)
            {
                Plugin.Log.LogWarning("Terminal : mots-clés vanilla introuvables.");
                return;
            }

            // The Contains check keeps repeated calls from adding the level to the catalogue
            // twice.
            if (!terminal.moonsCatalogueList.Contains(Level))
                terminal.moonsCatalogueList = terminal.moonsCatalogueList.Concat(new[] { Level }).ToArray();

            // Liste « moons » : ajoute la lune après la dernière entrée.
            if (vMoons?.specialKeywordResult != null && !vMoons.specialKeywordResult.displayText.Contains("Overworld"))
            {
                string t = vMoons.specialKeywordResult.displayText;
                int i = t.LastIndexOf("[planetTime]");
                if (i >= 0)
                {
                    int eol = t.IndexOf('\n', i); if (eol < 0) eol = t.Length;
                    vMoons.specialKeywordResult.displayText = t.Insert(eol, "\n* Overworld [planetTime]");
                }
            }

            // Each word gets its own keyword, route node and info node; any word that already
            // exists is skipped.
            string[] words = { "overworld", "minecraft" };

            foreach (string word in words)
            {
                if (nodes.allKeywords.Any(k => k.word == word)) continue;

                var kw = ScriptableObject.CreateInstance<TerminalKeyword>();
                kw.name = word;
                kw.word = word;
                // Setting route as the default verb lets the bare word act like "route overworld".
                kw.defaultVerb = vRoute;
                kw.hideFlags |= HideFlags.HideAndDontSave;
                nodes.allKeywords = nodes.allKeywords.Concat(new[] { kw }).ToArray();

                // route overworld : copie d'un nœud de route existant, confirmation redirigée vers cette lune.
                var tplRoute = vRoute.compatibleNouns
                    .FirstOrDefault(c => c.result != null && c.result.buyRerouteToMoon == -2);
                var routeNode = tplRoute != null ? UnityEngine.Object.Instantiate(tplRoute.result) : ScriptableObject.CreateInstance<TerminalNode>();
                routeNode.name = "routeOverworld";
                routeNode.displayText = "The cost to route to 64 Overworld is [totalCost]. It is currently [currentPlanetTime] on this moon.\n\nPlease CONFIRM or DENY.\n\n";
                routeNode.buyRerouteToMoon = -2;
                routeNode.itemCost = Plugin.RoutePrice.Value;
                routeNode.displayPlanetInfo = LevelIndex;
                routeNode.hideFlags |= HideFlags.HideAndDontSave;
                // Options whose result has buyRerouteToMoon >= 0 are cloned and retargeted to this
                // moon at the configured price. All other options, such as deny, are kept as they
                // are.
                if (routeNode.terminalOptions != null && routeNode.terminalOptions.Length > 0)
                {
                    var opts = new List<CompatibleNoun>();
                    foreach (var o in routeNode.terminalOptions)
                    {
                        if (o.result != null && o.result.buyRerouteToMoon >= 0)
                        {
                            var ok = UnityEngine.Object.Instantiate(o.result);
                            ok.name = "routeOverworldConfirm";
                            ok.buyRerouteToMoon = LevelIndex;
                            ok.itemCost = Plugin.RoutePrice.Value;
                            ok.displayText = "Routing autopilot to 64 Overworld.\nYour new balance is [playerCredits].\n\nMind the creepers. And put the sand back where you found it.\n\n";
                            ok.hideFlags |= HideFlags.HideAndDontSave;
                            opts.Add(new CompatibleNoun(o.noun, ok));
                        }
                        else opts.Add(o);
                    }

                    routeNode.terminalOptions = opts.ToArray();
                }

                // Pairs the new keyword with its route node under the route verb.
                vRoute.compatibleNouns = vRoute.compatibleNouns.Concat(new[] { new CompatibleNoun(kw, routeNode) }).ToArray();

                // info overworld : fiche de la planète
                var tplInfo = vInfo.compatibleNouns
                    .FirstOrDefault(c => c.result != null && c.result.displayPlanetInfo >= 0);
                var infoNode = tplInfo != null ? UnityEngine.Object.Instantiate(tplInfo.result) : ScriptableObject.CreateInstance<TerminalNode>();
                infoNode.name = "infoOverworld";
                infoNode.displayPlanetInfo = LevelIndex;
                infoNode.hideFlags |= HideFlags.HideAndDontSave;
                infoNode.displayText =
                    "64 Overworld\n" +
                    "----------------------\n\n" +
                    "Conditions: A blocky world under a square sun. Gentle meadows, a cold mountain, a quiet " +
                    "village and a desert pyramid nobody remembers building. The main facility is reached " +
                    "through an old mineshaft cut into the mountain. A ruined portal of black glass hums to " +
                    "the east.\n\n" +
                    "History: Surveyors gave up mapping it after every map came back as a grid of perfect " +
                    "squares.\n\n" +
                    "Fauna: Diverse. Avoid anything green that hisses.\n\n";

                vInfo.compatibleNouns = vInfo.compatibleNouns.Concat(new[] { new CompatibleNoun(kw, infoNode) }).ToArray();
            }

            Plugin.Log.LogInfo("Terminal : lune Overworld disponible (route overworld / info overworld).");
        }
    }
}
