// Stand-in for the game (GameNetcodeStuff.PlayerControllerB, CauseOfDeath), not the real game: the
// player's data and the host's acts on it: damage, death, teleport, item slots.
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public enum CauseOfDeath
{
    Unknown,
    Blast,
    Abandoned,
    Burning,
}

namespace GameNetcodeStuff
{
    /// <summary>
    /// A player. The host builds it: a GameObject tagged "Player" with a CharacterController, this
    /// component and a child Camera as gameplayCamera.
    /// </summary>
    public class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername;
        public int health = 100;
        public bool isPlayerDead;
        public bool isPlayerControlled = true;
        public bool criticallyInjured;
        public bool bleedingHeavily;
        public EnemyAI inAnimationWithEnemy;
        public bool inSpecialInteractAnimation;
        public bool isInsideFactory;
        public bool isInHangarShipRoom;
        public bool isClimbingLadder;
        public bool isSinking;
        public bool isFallingFromJump;
        public float fallValue;
        public float fallValueUncapped;
        public float jumpForce = 13f;
        public Vector2 moveInputVector;
        public CharacterController thisController;
        public Transform thisPlayerBody;
        public Camera gameplayCamera;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public float cameraUp;

        public bool AllowPlayerDeath() => true;

        /// <summary>
        /// Here callRPC and hasDamageSFX are ignored. In the game they sync the damage over the
        /// network and play the hurt sound.
        /// </summary>
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown,
            int deathAnimation = 0, bool fallDamage = false, Vector3 force = default)
        {
            if (isPlayerDead) return;
            health -= damageNumber;
            if (health <= 0)
            {
                health = 0;
                KillPlayer(force, true, causeOfDeath, deathAnimation);
            }
            else if (health < 20) criticallyInjured = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0,
            Vector3 positionOffset = default)
        {
            if (isPlayerDead || !AllowPlayerDeath()) return;
            isPlayerDead = true;
            isPlayerControlled = false;
            health = 0;
            var round = StartOfRound.Instance;
            if (round != null && round.allPlayerScripts.All(p => p.isPlayerDead)) round.allPlayersDead = true;
        }

        public void DestroyItemInSlotAndSync(int itemSlot)
        {
            var item = ItemSlots[itemSlot];
            ItemSlots[itemSlot] = null;
            if (item != null) Destroy(item.gameObject);
        }

        public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0f, bool allowInteractTrigger = false, bool enableController = true)
        {
            transform.position = pos;
            if (withRotation) transform.rotation = Quaternion.Euler(0f, rot, 0f);
        }

        /// <summary>
        /// An empty body in this stub. In the game it raises the local player's fear level toward
        /// targetFearLevel.
        /// </summary>
        public void JumpToFearLevel(float targetFearLevel, bool onlyGoUp = true)
        {
        }
    }
}
