// Stand-in for the game (Landmine, EntranceTeleport, QuicksandTrigger), not the real game: the
// explosion's damage to players, the entrance teleport, and the water zone's data.
using System.Linq;
using UnityEngine;

public class Landmine : MonoBehaviour
{
    /// <summary>Kills the living players within killRange and damages those within damageRange.</summary>
    public static void SpawnExplosion(Vector3 explosionPosition, bool spawnExplosionEffect = false, float killRange = 1f, float damageRange = 1f,
        int nonLethalDamage = 50, float physicsForce = 0f, GameObject overridePrefab = null, bool goThroughCar = false)
    {
        foreach (var player in StartOfRound.Instance.allPlayerScripts)
        {
            if (player == null || player.isPlayerDead) continue;
            float distance = Vector3.Distance(player.transform.position, explosionPosition);
            if (distance < killRange) player.KillPlayer(Vector3.up * physicsForce, true, CauseOfDeath.Blast);
            else if (distance < damageRange) player.DamagePlayer(nonLethalDamage, true, true, CauseOfDeath.Blast);
        }
    }
}

/// <summary>A door of the facility; it takes the local player to the matching door on the other side.</summary>
public class EntranceTeleport : MonoBehaviour
{
    public int entranceId;
    public bool isEntranceToBuilding;
    public Transform entrancePoint;

    public void TeleportPlayer()
    {
        var player = GameNetworkManager.Instance.localPlayerController;
        var other = FindObjectsOfType<EntranceTeleport>()
            .FirstOrDefault(e => e.entranceId == entranceId && e.isEntranceToBuilding != isEntranceToBuilding);
        if (player == null || other == null) return;
        player.TeleportPlayer(other.entrancePoint.position);
        player.isInsideFactory = isEntranceToBuilding;
    }
}

/// <summary>A zone that slows and sinks players; with isWater it is water.</summary>
public class QuicksandTrigger : MonoBehaviour
{
    public bool isWater;
    public float movementHinderance;
    public float sinkingSpeedMultiplier;
    public int audioClipIndex;
}
