// Stand-in for the game (StartOfRound, RoundManager, TimeOfDay, HUDManager, menus), not the real
// game: the round's data holders and the few acts of the host that the plug-in's jobs end in.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

/// <summary>The ship and the round: the levels, the players, the current level.</summary>
public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;

    public SelectableLevel[] levels = new SelectableLevel[0];
    public SelectableLevel currentLevel;
    public int currentLevelID;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public PlayerControllerB localPlayerController;
    public bool allPlayersDead;
    public int collidersAndRoomMaskAndDefault;
    public bool hangarDoorsClosed;
    public bool inShipPhase = true;
    public List<ulong> fullyLoadedPlayers = new();
    public bool shipHasLanded;
    public Transform shipLandingPosition;
    public Transform elevatorTransform;
    public FootstepSurface[] footstepSurfaces = new FootstepSurface[0];
    public string[] naturalSurfaceTags = new string[0];
    public AllItemsList allItemsList;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        Instance = this;
    }

    public void ChangeLevel(int levelID)
    {
        currentLevelID = levelID;
        currentLevel = levels[levelID];
    }

    public void ArriveAtLevel()
    {
    }
}

/// <summary>The round on a moon: the dungeon, the scrap and the enemies.</summary>
public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;

    public IndoorMapType[] dungeonFlowTypes = new IndoorMapType[0];
    public List<EnemyAI> SpawnedEnemies = new();
    public GameObject[] insideAINodes = new GameObject[0];
    public GameObject[] outsideAINodes = new GameObject[0];
    public bool dungeonCompletedGenerating;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>The game's own scrap is not spawned by the stand-in.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel()
    {
    }

    public void SyncScrapValuesClientRpc(NetworkObjectReference[] spawnedScrap, int[] allScrapValue)
    {
        for (int i = 0; i < spawnedScrap.Length; i++)
            if (spawnedScrap[i].TryGet(out var networkObject))
                networkObject.GetComponent<GrabbableObject>().SetScrapValue(allScrapValue[i]);
    }

    public NetworkObjectReference SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null)
    {
        enemyType ??= StartOfRound.Instance.currentLevel.Enemies[enemyNumber].enemyType;
        var enemy = Instantiate(enemyType.enemyPrefab, spawnPosition, Quaternion.Euler(0f, yRot, 0f));
        var networkObject = enemy.GetComponent<NetworkObject>();
        networkObject.Spawn(true);
        SpawnedEnemies.Add(enemy.GetComponent<EnemyAI>());
        return networkObject;
    }

    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange = 10f, float noiseLoudness = 0.5f, int timesPlayedInSameSpot = 0,
        bool noiseIsInsideClosedShip = false, int noiseID = 0)
    {
    }

    public void GetOutsideAINodes(bool forceRefresh = false)
    {
        outsideAINodes = GameObject.FindGameObjectsWithTag("OutsideAINode");
    }
}

/// <summary>The day's clock and the sun.</summary>
public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;

    public float globalTime;
    public float totalTime = 1000f;
    public Component sunAnimator;
    public Light sunIndirect;
    public Light sunDirect;
    public WeatherEffect[] effects = new WeatherEffect[0];

    private void Awake()
    {
        Instance = this;
    }
}

/// <summary>The player's screen: health and tips. The last tip is kept and written to the console.</summary>
public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    public string lastTipHeader;
    public string lastTipBody;

    private void Awake()
    {
        Instance = this;
    }

    public void UpdateHealthUI(int health, bool hurtPlayer = true)
    {
    }

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        lastTipHeader = headerText;
        lastTipBody = bodyText;
        Console.Out.WriteLine($"[Tip] {headerText} : {bodyText}");
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public PlayerControllerB localPlayerController;
    public string currentSaveFileName;

    private void Awake()
    {
        Instance = this;
    }
}

/// <summary>The main menu. Its buttons do nothing in the stand-in.</summary>
public class MenuManager : MonoBehaviour
{
    public bool isInitScene;
    public MenuInputField lobbyNameInputField;

    public void ClickHostButton()
    {
    }

    public void ConfirmHostButton()
    {
    }
}

/// <summary>A text field of the menu (the stand-in's own plain type).</summary>
public class MenuInputField
{
    public string text;
}

public class PreInitSceneScript : MonoBehaviour
{
    public void ChooseLaunchOption(bool online)
    {
    }
}

public class StartMatchLever : MonoBehaviour
{
    public bool singlePlayerEnabled;
    public bool leverHasBeenPulled;

    public void StartGame()
    {
    }
}

[Serializable]
public class FootstepSurface
{
    public string surfaceTag;
}

[Serializable]
public class IndoorMapType
{
    public DunGen.DungeonFlow dungeonFlow;
}

[Serializable]
public class WeatherEffect
{
    public string name;
    public GameObject effectObject;
    public GameObject effectPermanentObject;
    public bool lerpPosition;
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new();
}

namespace DunGen
{
    /// <summary>A dungeon layout; only its name is read.</summary>
    public class DungeonFlow : ScriptableObject
    {
    }
}
