/*
 * Saves a player from death by intercepting the kill call with a Harmony prefix. If the player
 * holds a totem item in any slot, the totem is destroyed, health is set to 25, and the kill is
 * cancelled. Totems.Effect then plays a short burst of golden-green cube particles and a chime in
 * front of the player's camera.
 */
using GameNetcodeStuff;
using HarmonyLib;
using MinecraftMoon.World;
using UnityEngine;

namespace MinecraftMoon.Items
{
    // Le porteur d'un totem échappe à la mort : le totem est consommé et il reste en vie avec 25 PV.
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.KillPlayer))]
    internal static class TotemPatch
    {
        /// <summary>
        /// Returning true lets the normal KillPlayer run; returning false cancels the death.
        /// </summary>
        static bool Prefix(PlayerControllerB __instance, CauseOfDeath causeOfDeath)
        {
            var p = __instance;
            // Acts only on the owning client, for a living player who may die now. Deaths during
            // enemy or special interact animations, and the Abandoned cause, are left alone.
            if (!p.IsOwner || p.isPlayerDead || !p.AllowPlayerDeath()) return true;
            if (p.inAnimationWithEnemy != null || p.inSpecialInteractAnimation || causeOfDeath == CauseOfDeath.Abandoned) return true;
            var totem = McItems.Find("McTotem")?.Item;
            if (totem == null) return true;
            // Takes the first inventory slot holding an item whose properties are the registered
            // totem Item; one totem is used up per saved death.
            int slot = System.Array.FindIndex(p.ItemSlots, s => s != null && s.itemProperties == totem);
            if (slot < 0) return true;

            // The totem is removed before health is restored, so a second lethal hit needs another
            // totem.
            p.DestroyItemInSlotAndSync(slot);
            p.health = 25;
            p.criticallyInjured = false;
            p.bleedingHeavily = false;
            HUDManager.Instance.UpdateHealthUI(25, false);
            HUDManager.Instance.DisplayTip("Totem of undying", "It saved your life!");
            Totems.Effect(p);
            Plugin.Log.LogInfo($"Totem utilisé par {p.playerUsername} ({causeOfDeath}).");
            return false;
        }
    }

    internal static class Totems
    {
        /// <summary>
        /// The effect object is spawned 0.6 units in front of the camera and destroyed after 4 s,
        /// which outlasts the 1 s burst and the particles' 1.6 s life.
        /// </summary>
        public static void Effect(PlayerControllerB p)
        {
            var go = new GameObject("TotemEffect");
            go.transform.position = p.gameplayCamera.transform.position + p.gameplayCamera.transform.forward * .6f;
            var ps = go.AddComponent<ParticleSystem>();
            // The system must be stopped and cleared before its duration can be changed, because
            // Unity does not allow changing the duration while it plays.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 1f; main.loop = false; main.startLifetime = 1.6f;
            main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 6f);
            main.startSize = new ParticleSystem.MinMaxCurve(.03f, .08f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1, .85f, .2f), new Color(.3f, 1, .3f));
            main.gravityModifier = .3f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var em = ps.emission;
            em.rateOverTime = 0;
            // No continuous emission: a single burst of 160 particles at time 0.
            em.SetBursts(new[] { new ParticleSystem.Burst(0f, 160) });
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere; shape.radius = .3f;
            var psr = go.GetComponent<ParticleSystemRenderer>();
            psr.sharedMaterial = MatLib.TorchFlame;
            psr.renderMode = ParticleSystemRenderMode.Mesh;
            psr.mesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
            ps.Play();
            var sfx = go.AddComponent<AudioSource>();
            // A spatial blend of 0 plays the chime as 2D sound, at the same volume wherever the
            // listener stands.
            sfx.spatialBlend = 0; sfx.PlayOneShot(Music.TotemChime, .9f);
            Object.Destroy(go, 4f);
        }
    }
}
