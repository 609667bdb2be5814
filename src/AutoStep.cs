using GameNetcodeStuff;
using MinecraftMoon.World;
using UnityEngine;

namespace MinecraftMoon
{
    /// <summary>
    /// Marche sur les pentes style Minecraft : quand le joueur avance dans un bloc solide et qu'il y a deux blocs de
    /// passage au-dessus, il monte d'un bloc (sur les arêtes, même si les bords frôlent le bloc de dessus).
    /// </summary>
    internal class AutoStep : MonoBehaviour
    {
        // Direction forcée (ex. runtest pour un saut sans toucher les touches).
        internal static Vector3? TestDirection;

        Vector3 lastPos;
        float lift;
        float cooldown;
        bool jumping;
        bool airborne;

        void Update()
        {
            var player = GameNetworkManager.Instance?.localPlayerController;
            var world = MoonBuilder.World;
            if (player == null || world == null || Plugin.StepHeight.Value <= 0f) return;

            var controller = player.thisController;
            Vector3 pos = player.transform.position;
            // Speed comes from the change in position. The floor on deltaTime avoids dividing by
            // zero on a frame with no elapsed time.
            Vector3 vel = (pos - lastPos) / Mathf.Max(Time.deltaTime, 0.0001f);
            lastPos = pos;

            cooldown -= Time.deltaTime;

            // Quitte la pose « en l'air » uniquement après avoir été réellement au sol (évite de perdre ses
            // mouvements quand le CharacterController repasse brièvement « dans le sol »).
            if (jumping)
            {
                // The step pose ends only after the player has left the ground and landed again.
                // Otherwise it ends once cooldown reaches -0.5, which is 0.85 s after a step sets
                // it to 0.35.
                if (!controller.isGrounded) airborne = true;
                else if (airborne || cooldown < -0.5f)
                {
                    jumping = false;
                    player.isFallingFromJump = false;
                }
            }

            // A step found on the previous frame is applied here and the frame ends, so no new
            // step is checked while one starts.
            if (lift > 0f)
            {
                // This is the upward speed for a rise of StepHeight + 0.3 with g = 38, capped at
                // jumpForce. A StepHeight of 1 gives about 9.9.
                player.fallValue = Mathf.Min(player.jumpForce, Mathf.Sqrt(2f * 38f * (Plugin.StepHeight.Value + 0.3f)));
                player.fallValueUncapped = player.fallValue;
                player.isFallingFromJump = true;
                jumping = true;
                airborne = false;
                lift = 0f;
                if (TestDirection != null)
                    Plugin.Log.LogInfo($"AutoStep : saut (force {player.fallValue:0.0})");
                return;
            }

            if (TestDirection.HasValue)
            {
                int dy0 = VoxelWorld.BY(pos.y + 0.1f);
                Plugin.Log.LogInfo($"AutoStep : pos={pos} dedans={player.isInsideFactory} vaisseau={player.isInHangarShipRoom} échelle={player.isClimbingLadder} anim={player.inSpecialInteractAnimation} enfonce={player.isSinking} cd={cooldown:0.00} bloc dessous={world.Get(VoxelWorld.BX(pos.x), dy0 - 1, VoxelWorld.BZ(pos.z))} devant={world.Get(VoxelWorld.BX(pos.x + 0.75f), dy0, VoxelWorld.BZ(pos.z))}");
            }

            if (player.isInsideFactory || player.isInHangarShipRoom || player.isClimbingLadder || player.isPlayerDead
                || player.inSpecialInteractAnimation || player.isSinking || cooldown > 0f) return;

            // Pieds sur le sol (à 0,2 près) et bloc solide sous les pieds.
            int by = VoxelWorld.BY(pos.y + 0.1f);
            // Row by starts at height OY + by, and the feet must be at most 0.2 above it.
            bool grounded = pos.y - (VoxelWorld.OY + by) <= 0.2f;
            bool solidBelow = Blocks.IsSolid(world.Get(VoxelWorld.BX(pos.x), by - 1, VoxelWorld.BZ(pos.z)));
            if (!grounded || !solidBelow) return;

            // Direction : joueur qui appuie, sinon vitesse réelle (ou TestDirection).
            Vector3 horizontal = new Vector3(vel.x, 0f, vel.z);
            Vector3 wish = TestDirection ?? (player.moveInputVector.sqrMagnitude > 0.01f
                ? player.transform.TransformDirection(new Vector3(player.moveInputVector.x, 0f, player.moveInputVector.y))
                : horizontal);
            if (wish.sqrMagnitude < 0.01f) return;

            Vector3 dir = wish.normalized;
            Vector3 front = pos + dir * 0.75f;
            int fx = VoxelWorld.BX(front.x), fz = VoxelWorld.BZ(front.z);
            int hx = VoxelWorld.BX(pos.x), hz = VoxelWorld.BZ(pos.z);
            // The probe 0.75 ahead must reach the next column, or there is nothing to step onto.
            if (fx == hx && fz == hz) return;

            if (!Blocks.IsSolid(world.Get(fx, by, fz))) return;
            // The target block needs two free blocks above it, and the player's own column needs a
            // free block at by + 2.
            if (Blocks.IsSolid(world.Get(fx, by + 1, fz)) || Blocks.IsSolid(world.Get(fx, by + 2, fz))) return;
            if (Blocks.IsSolid(world.Get(hx, by + 2, hz))) return;

            var block = world.Get(fx, by, fz);
            // Cactus is never climbed, and neither is glass standing on glass. by > 0 keeps the
            // row below non-negative.
            if (block == B.Cactus || (block == B.Glass && by > 0
                && Blocks.IsSolid(world.Get(fx, by - 1, fz)) && world.Get(fx, by - 1, fz) == B.Glass)) return;

            lift = Plugin.StepHeight.Value;
            cooldown = 0.35f;
        }
    }

    internal class LavaTrigger : MonoBehaviour
    {
        float next;

        void OnTriggerStay(Collider other)
        {
            if (Time.time < next || !other.CompareTag("Player")) return;
            var player = other.GetComponent<PlayerControllerB>();
            // Only the local player is damaged, at most once every 0.5 s per trigger.
            if (player == null || player != GameNetworkManager.Instance.localPlayerController || player.isPlayerDead) return;
            next = Time.time + 0.5f;
            player.DamagePlayer(Plugin.LavaDamage.Value, true, true, CauseOfDeath.Burning, 0, false, Vector3.up * 2f);
        }
    }
}
