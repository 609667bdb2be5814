// Stand-in for the content-registration library the plug-in calls (namespace LethalLib.Modules), not
// the real library: registrations are only recorded in public lists; network prefabs are kept
// under one hidden, inactive holder.
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Object = UnityEngine.Object;

namespace LethalLib.Modules
{
    public static class Items
    {
        public class ScrapItem
        {
            public Item item;
            public int rarity;
            public Levels.LevelTypes levelFlags;
        }

        public static readonly List<ScrapItem> scrapItems = new();

        public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes levelFlags)
            => scrapItems.Add(new ScrapItem { item = spawnableItem, rarity = rarity, levelFlags = levelFlags });
    }

    public static class Enemies
    {
        public enum SpawnType { Outside }

        public class SpawnableEnemy
        {
            public EnemyType enemy;
            public int rarity;
            public Levels.LevelTypes levelFlags;
            public SpawnType spawnType;
            public TerminalNode infoNode;
            public TerminalKeyword infoKeyword;
        }

        public static readonly List<SpawnableEnemy> spawnableEnemies = new();

        public static void RegisterEnemy(EnemyType enemy, int rarity, Levels.LevelTypes levelFlags, SpawnType spawnType,
            TerminalNode infoNode = null, TerminalKeyword infoKeyword = null)
            => spawnableEnemies.Add(new SpawnableEnemy
            {
                enemy = enemy, rarity = rarity, levelFlags = levelFlags, spawnType = spawnType,
                infoNode = infoNode, infoKeyword = infoKeyword,
            });
    }

    public static class Levels
    {
        [Flags]
        public enum LevelTypes
        {
            None = 1,
        }
    }

    public static class NetworkPrefabs
    {
        static GameObject holder;

        /// <summary>
        /// A new GameObject with a NetworkObject, under a hidden inactive holder kept across scenes:
        /// active itself but not in hierarchy, so its Awake waits for an Instantiate.
        /// </summary>
        public static GameObject CreateNetworkPrefab(string name)
        {
            if (holder == null)
            {
                holder = new GameObject("NetworkPrefabs") { hideFlags = HideFlags.HideAndDontSave };
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
            }
            var prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform, false);
            prefab.AddComponent<NetworkObject>();
            return prefab;
        }
    }
}
