// Stand-in for the game (EnemyAI, EnemyType and their helpers), not the real game: the AI's host
// side done plainly: the AI interval, destinations, a walk over the AI nodes, targeting, death.
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

/// <summary>What an enemy is: its prefab and spawn settings.</summary>
public class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
    public AnimationCurve probabilityCurve;
    public AnimationCurve numberSpawnedFalloff;
    public int MaxCount;
    public float PowerLevel;
    public bool isOutsideEnemy;
    public bool isDaytimeEnemy;
    public bool canDie;
    public bool destroyOnDeath;
    public bool canBeStunned;
    public float stunTimeMultiplier;
    public bool canSeeThroughFog;
    public float loudnessMultiplier;
}

[Serializable]
public class EnemyBehaviourState
{
    public string name;
}

/// <summary>The enemy's hit box: shovels and explosions reach the enemy through it.</summary>
public class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;
}

/// <summary>A walk from AI node to AI node within searchWidth of where it started.</summary>
public class AISearchRoutine
{
    public float searchWidth = 200f;
    public bool loopSearch = true;
    public bool inProgress;
    public Vector3 startOfSearch;
    public List<GameObject> visitedNodes = new();
}

/// <summary>
/// Base of every enemy. The owner runs DoAIInterval every AIIntervalTime seconds; it sends the
/// agent to the destination and moves a search on to its next node.
/// </summary>
public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public int enemyHP;
    public float AIIntervalTime;
    public EnemyBehaviourState[] enemyBehaviourStates = new EnemyBehaviourState[0];
    public int currentBehaviourStateIndex;
    public Transform eye;
    public AudioSource creatureSFX;
    public AudioSource creatureVoice;
    public NavMeshAgent agent;
    public PlayerControllerB targetPlayer;
    public bool isEnemyDead;
    public bool isOutside;
    public GameObject[] allAINodes = new GameObject[0];
    public Vector3 destination;
    public bool moveTowardsDestination;
    public AISearchRoutine currentSearch;
    float intervalTimer;

    public virtual void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        isOutside = enemyType.isOutsideEnemy;
        allAINodes = GameObject.FindGameObjectsWithTag(isOutside ? "OutsideAINode" : "AINode");
    }

    public virtual void Update()
    {
        if (!IsOwner || isEnemyDead) return;
        intervalTimer -= Time.deltaTime;
        if (intervalTimer > 0f) return;
        intervalTimer = AIIntervalTime;
        DoAIInterval();
    }

    public virtual void DoAIInterval()
    {
        // Node reached: the search goes on to the next one.
        if (currentSearch != null && currentSearch.inProgress && Vector3.Distance(transform.position, destination) < 1.5f)
            NextSearchNode();
        if (moveTowardsDestination && agent != null && agent.enabled)
            agent.SetDestination(destination);
    }

    public void SwitchToBehaviourState(int stateIndex)
    {
        currentBehaviourStateIndex = stateIndex;
    }

    public bool SetDestinationToPosition(Vector3 position, bool checkForPath = false)
    {
        destination = position;
        moveTowardsDestination = true;
        return true;
    }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch = null)
    {
        currentSearch = newSearch ?? new AISearchRoutine();
        currentSearch.startOfSearch = startOfSearch;
        currentSearch.visitedNodes.Clear();
        currentSearch.inProgress = true;
        NextSearchNode();
    }

    public void StopSearch(AISearchRoutine search, bool clear = true)
    {
        if (search == null) return;
        search.inProgress = false;
        if (clear) search.visitedNodes.Clear();
    }

    /// <summary>Walks to the nearest unvisited node in range; a looping search starts over when all are visited.</summary>
    void NextSearchNode()
    {
        var search = currentSearch;
        GameObject best = null;
        float bestDistance = float.MaxValue;
        foreach (var node in allAINodes)
        {
            if (node == null || search.visitedNodes.Contains(node)
                || Vector3.Distance(node.transform.position, search.startOfSearch) > search.searchWidth) continue;
            float d = Vector3.Distance(node.transform.position, transform.position);
            if (d < bestDistance) { best = node; bestDistance = d; }
        }
        if (best == null)
        {
            if (search.loopSearch && search.visitedNodes.Count > 0) { search.visitedNodes.Clear(); NextSearchNode(); }
            else search.inProgress = false;
            return;
        }
        search.visitedNodes.Add(best);
        SetDestinationToPosition(best.transform.position);
    }

    public bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideFactoryCheck = false)
    {
        return playerScript != null && playerScript.isPlayerControlled && !playerScript.isPlayerDead
            && playerScript.inAnimationWithEnemy == null
            && !(cannotBeInShip && playerScript.isInHangarShipRoom)
            && (overrideInsideFactoryCheck || isOutside != playerScript.isInsideFactory);
    }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
    }

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        if (destroy) Destroy(gameObject);
    }

    public void KillEnemyOnOwnerClient(bool overrideDestroy = false)
    {
        KillEnemy(overrideDestroy || enemyType.destroyOnDeath);
    }

    public virtual void OnDestroy()
    {
        if (RoundManager.Instance != null) RoundManager.Instance.SpawnedEnemies.Remove(this);
    }
}

/// <summary>The game's outside cat-like enemy; the plug-in only recognises it.</summary>
public class PumaAI : EnemyAI
{
}
