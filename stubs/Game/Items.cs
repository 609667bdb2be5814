// Stand-in for the game (Item, GrabbableObject, Shovel, ScanNodeProperties, WalkieTalkie), not the
// real game: item data, a grabbable's scrap value, and the shovel's swing done plainly.
using Unity.Netcode;
using UnityEngine;

/// <summary>What an item is: its name, values, weight, offsets, sounds and animations.</summary>
public class Item : ScriptableObject
{
    public string itemName;
    public bool isScrap;
    public int minValue;
    public int maxValue;
    public float weight;
    public bool twoHanded;
    public bool twoHandedAnimation;
    public bool canBeGrabbedBeforeGameStart;
    public bool itemSpawnsOnGround;
    public bool requiresBattery;
    public bool syncUseFunction;
    public int highestSalePercentage;
    public bool allowDroppingAheadOfPlayer;
    public bool isConductiveMetal;
    public Vector3 restingRotation;
    public Vector3 rotationOffset;
    public Vector3 positionOffset;
    public float verticalOffset;
    public string[] toolTips;
    public Sprite itemIcon;
    public Mesh[] meshVariants;
    public Material[] materialVariants;
    public GameObject spawnPrefab;
    public AudioClip grabSFX;
    public AudioClip dropSFX;
    public AudioClip pocketSFX;
    public AudioClip throwSFX;
    public string grabAnim;
    public string useAnim;
    public string pocketAnim;
    public string throwAnim;
    public float grabAnimationTime;
    public bool holdButtonUse;
    public bool isDefensiveWeapon;
}

/// <summary>An object a player can pick up; a scrap one carries a value shown on its scan node.</summary>
public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable;
    public bool grabbableToEnemies;
    public bool isInFactory;
    public bool isInShipRoom;
    public GameNetcodeStuff.PlayerControllerB playerHeldBy;
    public MeshRenderer mainObjectRenderer;
    public float fallTime;
    public int scrapValue;

    public virtual void Start()
    {
    }

    public void SetScrapValue(int setValueTo)
    {
        scrapValue = setValueTo;
        var node = GetComponentInChildren<ScanNodeProperties>();
        if (node == null) return;
        node.subText = $"Value: ${setValueTo}";
    }

    public virtual void ItemActivate(bool used, bool buttonDown = true)
    {
    }

    public virtual void PocketItem()
    {
    }
}

public class PhysicsProp : GrabbableObject
{
}

/// <summary>
/// The shovel: the press reels up, the release swings and hits every enemy hit box that reaches
/// within 1.5 m of the holder's camera, in front of it.
/// </summary>
public class Shovel : GrabbableObject
{
    public int shovelHitForce;
    public AudioSource shovelAudio;
    public AudioClip reelUp;
    public AudioClip swing;
    public AudioClip[] hitSFX;

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        if (playerHeldBy == null) return;
        if (buttonDown)
        {
            shovelAudio.PlayOneShot(reelUp);
            return;
        }
        shovelAudio.PlayOneShot(swing);
        var cam = playerHeldBy.gameplayCamera.transform;
        foreach (var collider in Physics.OverlapSphere(cam.position, 1.5f))
        {
            var hitBox = collider.GetComponent<EnemyAICollisionDetect>();
            if (hitBox != null && Vector3.Dot(collider.bounds.center - cam.position, cam.forward) > 0f)
                hitBox.mainScript.HitEnemy(shovelHitForce, playerHeldBy, true);
        }
    }
}

/// <summary>What the scanner shows for an object.</summary>
public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
    public int nodeType;
    public int minRange;
    public int maxRange;
    public bool requiresLineOfSight;
    public int creatureScanID;
}

/// <summary>The walkie-talkie; relaying a sound to other walkies does nothing on one machine.</summary>
public class WalkieTalkie : GrabbableObject
{
    public static void TransmitOneShotAudio(AudioSource audioSource, AudioClip clip, float vol = 1f)
    {
    }
}
