// Stand-in for the game (SelectableLevel and its spawn tables), not the real game: data holders
// whose lists start empty so that a new level is usable.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A moon: its text, weather, scrap, enemies, interiors and planet.</summary>
public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public string sceneName;
    public int levelID;
    public string LevelDescription;
    public string riskLevel;
    public UnityEngine.Object videoReel;
    public float timeToArrive;
    public float DaySpeedMultiplier = 1f;
    public bool planetHasTime = true;
    public bool spawnEnemiesAndScrap = true;
    public bool overrideWeather;
    public bool lockedForDemo;
    public bool levelIncludesSnowFootprints;
    public bool canSpawnMold;
    public SpawnableOutsideObjectWithRarity[] spawnableOutsideObjects = new SpawnableOutsideObjectWithRarity[0];
    public RandomWeatherWithVariables[] randomWeathers = new RandomWeatherWithVariables[0];
    public LevelWeatherType currentWeather = LevelWeatherType.None;
    public float factorySizeMultiplier = 1f;
    public int minScrap;
    public int maxScrap;
    public int minTotalScrapValue;
    public int maxTotalScrapValue;
    public int maxEnemyPowerCount;
    public int maxOutsideEnemyPowerCount;
    public int maxDaytimeEnemyPowerCount;
    public List<SpawnableEnemyWithRarity> Enemies = new();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new();
    public List<SpawnableEnemyWithRarity> DaytimeEnemies = new();
    public AnimationCurve enemySpawnChanceThroughoutDay;
    public AnimationCurve outsideEnemySpawnChanceThroughDay;
    public AnimationCurve daytimeEnemySpawnChanceThroughDay;
    public List<SpawnableItemWithRarity> spawnableScrap = new();
    public SpawnableMapObject[] spawnableMapObjects = new SpawnableMapObject[0];
    public IndoorMapHazard[] indoorMapHazards = new IndoorMapHazard[0];
    public IntWithRarity[] dungeonFlowTypes = new IntWithRarity[0];
    public GameObject planetPrefab;
    public LevelAmbienceLibrary levelAmbienceClips;
}

/// <summary>The level's ambience sounds; only its name is read.</summary>
public class LevelAmbienceLibrary : ScriptableObject
{
}

[Serializable]
public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;

    public SpawnableItemWithRarity(Item spawnableItem, int rarity)
    {
        this.spawnableItem = spawnableItem;
        this.rarity = rarity;
    }
}

[Serializable]
public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;

    public SpawnableEnemyWithRarity(EnemyType enemyType, int rarity)
    {
        this.enemyType = enemyType;
        this.rarity = rarity;
    }
}

/// <summary>An object placed outside; the plug-in only empties the list.</summary>
[Serializable]
public class SpawnableOutsideObjectWithRarity
{
}

/// <summary>An object placed inside; the plug-in only shares the list.</summary>
[Serializable]
public class SpawnableMapObject
{
}

/// <summary>A hazard placed inside (the stand-in's own plain name); the plug-in only shares the list.</summary>
[Serializable]
public class IndoorMapHazard
{
}

[Serializable]
public class IntWithRarity
{
    public int id;
    public int rarity;

    public IntWithRarity(int id, int rarity, AnimationCurve curve = null)
    {
        this.id = id;
        this.rarity = rarity;
    }
}

[Serializable]
public class RandomWeatherWithVariables
{
    public LevelWeatherType weatherType;
    public int weatherVariable;
    public int weatherVariable2;
}

public enum LevelWeatherType
{
    None = -1,
    Rainy,
    Stormy,
    Foggy,
    Eclipsed,
}
