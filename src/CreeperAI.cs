/*
 * Drives a hostile creature that builds its own block model at runtime, chases the nearest player
 * it can see, hisses for 1.5 seconds when close and then explodes. DoAIInterval makes the owner's
 * decisions through the behaviour-state index: Roam searches or chases, Fuse waits, Boom is
 * terminal. Update runs on every machine, reacts to changes of that index with the hiss, the fear
 * jump or the explosion, and animates legs, head, swelling and flashing. stateTimer is shared by
 * both paths: Update advances it each frame, and DoAIInterval reads it to decide when the fuse
 * ends. Create builds the networked prefab, enemy type, scan node and terminal entry once at
 * registration.
 */
using System;
using System.Linq;
using BepInEx.Logging;
using GameNetcodeStuff;
using LethalLib.Modules;
using UnityEngine;
using UnityEngine.AI;
using static LethalLib.Modules.Enemies;
using static LethalLib.Modules.Levels;

namespace MinecraftMoon
{
    /// <summary>Creeper: silently walks up to the nearest visible player, hisses and explodes; moving away while it hisses makes it give up.</summary>
    internal class CreeperAI : EnemyAI
    {
        /// <summary>
        /// Indices into enemyBehaviourStates, so their order must match StateNames.
        /// </summary>
        public const int Roam = 0, Fuse = 1, Boom = 2;
        public static readonly string[] StateNames = { "Roam", "Fuse", "Boom" };

        Transform model, head, legFL, legFR, legBL, legBR;
        Renderer[] renderers;
        MaterialPropertyBlock mpb;
        AISearchRoutine roam;
        /// <summary>
        /// stateTimer counts seconds since entering Fuse and is also shortened by hits; dbgTimer
        /// spaces out the debug logs.
        /// </summary>
        float stateTimer, walkPhase, dbgTimer;
        bool exploded;
        Vector3 lastPos;
        /// <summary>
        /// Starts at -1 so the first Update always counts as a state change.
        /// </summary>
        int lastState = -1;

        /// <summary>
        /// Shared by every creeper, built on first use and then reused.
        /// </summary>
        static Mesh headMesh, bodyMesh, legMesh;
        static Material creeperMat;
        static Mesh faceMesh;

        public override void Start()
        {
            // A failed build only logs, leaving model null; Update then returns early, so the
            // creature has no animation or flash.
            try { BuildModel(); } catch (Exception e) { Plugin.Log.LogError("Creeper : modèle impossible : " + e); }
            base.Start();
            if (Plugin.DebugLogs.Value)
                Plugin.Log.LogInfo($"Creeper prêt en {transform.position}, dehors={isOutside}, nœuds={allAINodes?.Length}");
            // loopSearch keeps the roaming search going until a target stops it.
            roam = new AISearchRoutine { searchWidth = 80f, loopSearch = true };
            lastPos = transform.position;
        }

        void BuildModel()
        {
            Transform Part(string n, Mesh m, Vector3 pos)
            {
                var go = new GameObject(n);
                go.transform.SetParent(model, false); go.transform.localPosition = pos;
                go.AddComponent<MeshFilter>().sharedMesh = m;
                go.AddComponent<MeshRenderer>().sharedMaterial = CreeperMat;
                return go.transform;
            }
            // The head gets the skin tile passed three times, while the body and legs pass it
            // once.
            if (headMesh is null) headMesh = Keep(World.Decorations.Box(new Vector3(.5f, .5f, .5f), World.T.CreeperSkin, World.T.CreeperSkin, World.T.CreeperSkin, Vector3.zero));
            if (bodyMesh is null) bodyMesh = Keep(World.Decorations.Box(new Vector3(.5f, .75f, .25f), World.T.CreeperSkin, Vector3.zero));
            // The leg box is offset down by half its 0.375 height, so rotating the leg swings it
            // about its top like a hip.
            if (legMesh is null) legMesh = Keep(World.Decorations.Box(new Vector3(.25f, .375f, .25f), World.T.CreeperSkin, new Vector3(0, -.1875f, 0)));
            model = new GameObject("CreeperModel").transform;
            model.SetParent(transform, false);
            // Heights stack: legs cover 0 to 0.375, the 0.75 tall body 0.375 to 1.125, and the
            // head 1.125 to 1.625.
            Part("Body", bodyMesh, new Vector3(0, .75f, 0));
            head = Part("Head", headMesh, new Vector3(0, 1.375f, 0));
            var face = new GameObject("Face"); face.transform.SetParent(head, false);
            // 0.252 sits just past 0.25, half the head's 0.5 depth, so the face quad stays in
            // front of the head surface.
            face.transform.localPosition = new Vector3(0, 0, .252f);
            face.AddComponent<MeshFilter>().sharedMesh = FaceMesh;
            face.AddComponent<MeshRenderer>().sharedMaterial = CreeperMat;
            legFL = Part("LegFL", legMesh, new Vector3(-.125f, .375f, .25f));
            legFR = Part("LegFR", legMesh, new Vector3(.125f, .375f, .25f));
            legBL = Part("LegBL", legMesh, new Vector3(-.125f, .375f, -.25f));
            legBR = Part("LegBR", legMesh, new Vector3(.125f, .375f, -.25f));
            // Collected once, after all parts and the face exist, so the fuse flash reaches each
            // of them.
            renderers = model.GetComponentsInChildren<Renderer>();
            mpb = new MaterialPropertyBlock();
        }

        static Mesh Keep(Mesh m) { World.MatLib.Keep(m); return m; }
        /// <summary>
        /// Created lazily and cached, so every creeper shares one material.
        /// </summary>
        static Material CreeperMat => creeperMat ?? (creeperMat = World.MatLib.Lit("MC_Creeper", World.Textures.Atlas, false, false, false, 0.01f, 0.08f));
        static Mesh FaceMesh
        {
            get
            {
                if (faceMesh != null) return faceMesh;
                var buf = new World.MeshBuffer();
                Rect uv = World.Textures.Uv(World.T.CreeperFace);
                // A single 0.5 by 0.5 quad facing forward, textured with the face tile.
                buf.Quad(new Vector3(.25f, -.25f, 0), new Vector3(.25f, .25f, 0), new Vector3(-.25f, .25f, 0), new Vector3(-.25f, -.25f, 0), Vector3.forward, uv, true);
                return faceMesh = Keep(buf.ToMesh("CreeperFace"));
            }
        }

        public override void DoAIInterval()
        {
            base.DoAIInterval();
            // Once exploded, the owner only waits for the delayed despawn.
            if (isEnemyDead || exploded) return;
            var sor = StartOfRound.Instance;
            if (sor == null || sor.allPlayersDead) return;

            // dbgTimer drops by the interval length each tick, so with 0.2 s ticks a log line
            // appears about every 10 intervals (2 s).
            if (Plugin.DebugLogs.Value && (dbgTimer -= AIIntervalTime) < 0f)
            {
                dbgTimer = 2f;
                string extra = "";
                if (targetPlayer != null)
                {
                    NavMeshPath path = new NavMeshPath();
                    // Snaps the target onto the navmesh within 3 m to report whether the agent
                    // could reach them; this path is only logged, never used.
                    bool hit = NavMesh.SamplePosition(targetPlayer.transform.position, out NavMeshHit navHit, 3f, -1);
                    NavMesh.CalculatePath(transform.position, hit ? navHit.position : targetPlayer.transform.position, -1, path);
                    extra = $" joueurSurNavmesh={hit}({(hit ? Vector3.Distance(navHit.position, targetPlayer.transform.position) : -1f):0.0}) calcul={path.status}/{path.corners.Length}";
                }
                Plugin.Log.LogInfo($"Creeper{extra} {currentBehaviourStateIndex} pos={transform.position} navmesh={agent.isOnNavMesh} chemin={agent.pathStatus} dest={agent.destination} cible={(targetPlayer != null ? targetPlayer.playerUsername : "-")} vitesse={agent.velocity.magnitude:0.0}");
            }

            switch (currentBehaviourStateIndex)
            {
                case Roam:
                {
                    agent.speed = Plugin.CreeperSpeed.Value;
                    var target = targetPlayer;
                    // A chased player is kept up to 40 m away, while a new one is only picked
                    // within 28 m; the gap stops a player at the edge from flickering in and out
                    // of target.
                    if (target == null || !PlayerIsTargetable(target) || Vector3.Distance(target.transform.position, transform.position) > 40f)
                        target = targetPlayer = ClosestVisiblePlayer(28f);
                    if (target == null)
                    {
                        // With no target, a wandering search runs from the current position unless
                        // one is already going.
                        if (!roam.inProgress) StartSearch(transform.position, roam);
                        break;
                    }
                    if (roam.inProgress) StopSearch(roam);
                    SetDestinationToPosition(target.transform.position);
                    // Fusing needs both distance under 2.6 m and a clear line, so a wall between
                    // them does not start the hiss.
                    if (Vector3.Distance(target.transform.position, transform.position) < 2.6f && HasLineOfSight(target))
                    {
                        // Reset here as well as in Update, so the 1.5 s check below does not see a
                        // stale value on the owner.
                        stateTimer = 0f;
                        SwitchToBehaviourState(Fuse);
                    }
                    break;
                }
                case Fuse:
                    // The creeper stands still while hissing.
                    agent.speed = 0f;
                    // It gives up only past 6.5 m, well beyond the 2.6 m trigger, so stepping back
                    // slightly is not enough to escape.
                    if (targetPlayer == null || !PlayerIsTargetable(targetPlayer) || Vector3.Distance(targetPlayer.transform.position, transform.position) > 6.5f)
                    {
                        SwitchToBehaviourState(Roam);
                        break;
                    }
                    // Hits subtract 0.4 s from stateTimer, so each one delays the explosion.
                    if (stateTimer >= 1.5f) SwitchToBehaviourState(Boom);
                    break;
            }
        }

        PlayerControllerB ClosestVisiblePlayer(float range)
        {
            PlayerControllerB best = null;
            // Starting at the range makes it a hard cap: a player at 30 m is never chosen with
            // range 28.
            float bestDist = range;
            foreach (var p in StartOfRound.Instance.allPlayerScripts)
            {
                if (!PlayerIsTargetable(p)) continue;
                float d = Vector3.Distance(p.transform.position, transform.position);
                // Within 8 m a player is found even through walls; farther, e.g. at 20 m, line of
                // sight is required.
                if (d < bestDist && (d < 8f || HasLineOfSight(p))) { best = p; bestDist = d; }
            }
            return best;
        }

        /// <summary>
        /// Cast from 1.4 m up, the same height as the eye transform, to the player's camera,
        /// ignoring trigger colliders.
        /// </summary>
        bool HasLineOfSight(PlayerControllerB p) =>
            !Physics.Linecast(transform.position + Vector3.up * 1.4f, p.gameplayCamera.transform.position,
                StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore);

        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
            if (isEnemyDead || exploded) return;
            // Applied wherever the hit arrives, before the owner check, so the delay also slows
            // the local fuse flash.
            stateTimer = Mathf.Max(0f, stateTimer - 0.4f);
            if (!IsOwner) return;
            // Only the owner changes HP and kills; e.g. with 3 HP, three force-1 hits reach 0 and
            // kill.
            enemyHP -= force;
            if (enemyHP <= 0) KillEnemyOnOwnerClient();
            else if (playerWhoHit != null && currentBehaviourStateIndex == Roam) targetPlayer = playerWhoHit;
        }

        public override void KillEnemy(bool destroy = false)
        {
            base.KillEnemy(destroy);
            // A death by damage gets the smoke puff here; an explosion already made its own.
            if (!exploded) Poof();
            // The null check covers a model that failed to build.
            if (model != null) model.gameObject.SetActive(false);
        }

        // Visuals run on every machine; purely local

        public override void Update()
        {
            base.Update();
            if (model == null) return;
            float dt = Time.deltaTime;
            // Advanced every frame in every state; only its value after entering Fuse matters.
            stateTimer += dt;

            int s = currentBehaviourStateIndex;
            if (s != lastState)
            {
                if (s == Fuse)
                {
                    stateTimer = 0f;
                    creatureVoice.PlayOneShot(Music.Hiss, 1f);
                    // Also sends the hiss through walkie-talkies.
                    WalkieTalkie.TransmitOneShotAudio(creatureVoice, Music.Hiss, 0.8f);
                    var local = GameNetworkManager.Instance.localPlayerController;
                    // Only the local player within 10 m is frightened, on each machine.
                    if (local != null && Vector3.Distance(local.transform.position, transform.position) < 10f)
                        local.JumpToFearLevel(0.9f);
                }
                else if (lastState == Fuse) creatureVoice.Stop();
                // Runs on every machine when the index reaches Boom, so each client spawns the
                // explosion itself.
                if (s == Boom) Explode();
                lastState = s;
            }
            if (isEnemyDead || exploded) return;

            // Speed comes from the position change since the last frame, not from the agent; dt is
            // floored at 0.0001 so a zero frame time cannot divide by zero.
            Vector3 vel = (transform.position - lastPos) / Mathf.Max(dt, 0.0001f);
            lastPos = transform.position;
            Vector3 hv = new Vector3(vel.x, 0f, vel.z);
            float speed = hv.magnitude;
            walkPhase += dt * speed * 4f;
            // Amplitude grows with speed up to 35 degrees at 2 m/s or faster; at 2 m/s the phase
            // advances 8 radians per second.
            float swing = Mathf.Sin(walkPhase) * Mathf.Clamp01(speed / 2f) * 35f;
            // Diagonal legs move together, front-left with back-right, in opposite phase to the
            // other pair.
            legFL.localRotation = legBR.localRotation = Quaternion.Euler(swing, 0, 0);
            legFR.localRotation = legBL.localRotation = Quaternion.Euler(-swing, 0, 0);

            if (targetPlayer != null)
            {
                var want = Quaternion.LookRotation(targetPlayer.gameplayCamera.transform.position - head.position);
                // Turns the head toward the target's camera at a rate of dt times 6, a smoothing
                // rather than a fixed turn speed.
                head.rotation = Quaternion.Slerp(head.rotation, want, dt * 6f);
            }
            else head.localRotation = Quaternion.Slerp(head.localRotation, Quaternion.identity, dt * 4f);

            // Alternating white flash and swell
            bool fuse = s == Fuse;
            // Goes from 0 to 1 over the 1.5 s fuse and stays 0 outside Fuse.
            float prog = fuse ? Mathf.Clamp01(stateTimer / 1.5f) : 0f;
            // At 0.75 s, prog is 0.5, so the scale is 1.09 plus a 0.02 wobble; at the end it
            // reaches 1.18.
            model.localScale = Vector3.one * (1f + prog * 0.18f + (prog > 0f ? Mathf.Sin(stateTimer * 30f) * 0.02f : 0f));
            // Flash speed rises from 10 to 30 radians per second as the fuse burns, so the
            // blinking quickens.
            bool white = prog > 0f && Mathf.Sin(stateTimer * (10f + prog * 20f)) > 0f;
            // Emission is 4.01 while white and 0.01 otherwise, written through a property block so
            // the shared material is not changed.
            mpb.SetColor("_EmissiveColor", Color.white * ((white ? 4f : 0f) + 0.01f));
            foreach (var r in renderers) r.SetPropertyBlock(mpb);
        }

        void Explode()
        {
            // Guards against a second call once exploded.
            if (exploded) return;
            exploded = true;
            model.gameObject.SetActive(false);
            // The second radius is 2.2 times the kill radius, e.g. a kill range of 3 gives 6.6.
            Landmine.SpawnExplosion(transform.position + Vector3.up * 0.8f, true, Plugin.CreeperKillRange.Value, Plugin.CreeperKillRange.Value * 2.2f, 60, 6f, null, false);
            Poof();
            // Only the owner removes the enemy, 0.6 s later, giving the explosion time to play.
            if (IsOwner) Invoke(nameof(Despawn), 0.6f);
        }

        /// <summary>
        /// Skips the kill if the creature already died in the meantime.
        /// </summary>
        void Despawn() { if (!isEnemyDead) KillEnemyOnOwnerClient(true); }

        void Poof()
        {
            var go = new GameObject("CreeperPoof");
            go.transform.position = transform.position + Vector3.up * 0.8f;
            var ps = go.AddComponent<ParticleSystem>();
            // A newly added particle system starts playing, and Unity will not accept a new
            // duration while it plays, so it is stopped and cleared first.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 0.5f; main.loop = false;
            main.startLifetime = 1.2f; main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 2.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.15f, 0.35f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.85f, 0.85f, 0.85f), new Color(0.6f, 0.6f, 0.6f));
            main.gravityModifier = -0.1f;
            // No steady emission: a single burst of 25 particles at time 0.
            var em = ps.emission; em.rateOverTime = 0; em.SetBursts(new[] { new ParticleSystem.Burst(0f, 25) });
            var shape = ps.shape; shape.radius = 0.5f;
            var pr = go.GetComponent<ParticleSystemRenderer>();
            pr.renderMode = ParticleSystemRenderMode.Mesh;
            pr.mesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
            pr.sharedMaterial = World.MatLib.Cloud;
            ps.Play();
            // Three seconds covers the 0.5 s burst plus the 1.2 s particle lifetime.
            UnityEngine.Object.Destroy(go, 3f);
        }

        // Registration: creates the enemy type

        public static EnemyType Create()
        {
            var type = ScriptableObject.CreateInstance<EnemyType>();
            type.name = "Creeper"; type.enemyName = "Creeper";
            type.probabilityCurve = AnimationCurve.Constant(0, 1, 1);
            type.numberSpawnedFalloff = AnimationCurve.Constant(0, 1, 1);
            // A configured count of 0 or less still allows one creeper.
            type.MaxCount = Mathf.Max(1, Plugin.CreeperMaxCount.Value);
            type.PowerLevel = 1f;
            type.isOutsideEnemy = true; type.isDaytimeEnemy = false;
            type.canDie = true; type.destroyOnDeath = true;
            type.canBeStunned = true; type.stunTimeMultiplier = 1f;
            type.canSeeThroughFog = false;
            type.loudnessMultiplier = 1f;
            // Keeps the type from being unloaded as unused.
            type.hideFlags |= HideFlags.DontUnloadUnusedAsset;

            int layer = LayerMask.NameToLayer("Enemies");
            var prefab = NetworkPrefabs.CreateNetworkPrefab("MinecraftCreeper");
            prefab.layer = layer;
            var agent = prefab.AddComponent<NavMeshAgent>();
            agent.speed = 3.8f; agent.angularSpeed = 300f; agent.acceleration = 10f;
            // The agent's radius and height match the collision box below.
            agent.radius = 0.35f; agent.height = 1.65f; agent.stoppingDistance = 0.5f;
            var ai = prefab.AddComponent<CreeperAI>();
            ai.enemyType = type;
            ai.enemyHP = 3;
            ai.AIIntervalTime = 0.2f;
            ai.enemyBehaviourStates = StateNames.Select(n => new EnemyBehaviourState { name = n }).ToArray();
            var eye = new GameObject("Eye").transform; eye.SetParent(prefab.transform, false);
            // Placed at the same 1.4 m height the line-of-sight cast uses.
            eye.localPosition = new Vector3(0f, 1.4f, 0.25f);
            ai.eye = eye;
            ai.creatureSFX = Audio(prefab.transform, "CreeperSFX", 20f);
            ai.creatureVoice = Audio(prefab.transform, "CreeperVoice", 28f);
            // Collider: this is what the turret, the mine and the shovel detect
            var col = new GameObject("CreeperCollision") { layer = layer, tag = "Enemy" };
            col.transform.SetParent(prefab.transform, false);
            // A trigger with a kinematic Rigidbody still gets trigger events without being pushed
            // by physics.
            var box = col.AddComponent<BoxCollider>(); box.isTrigger = true;
            box.center = new Vector3(0f, 0.82f, 0f); box.size = new Vector3(0.6f, 1.65f, 0.7f);
            var rb = col.AddComponent<Rigidbody>(); rb.isKinematic = true; rb.useGravity = false;
            col.AddComponent<EnemyAICollisionDetect>().mainScript = ai;
            // The scan node sits on its own layer with a trigger box.
            var scan = new GameObject("ScanNode") { layer = LayerMask.NameToLayer("ScanNode") };
            scan.transform.SetParent(prefab.transform, false);
            scan.transform.localPosition = new Vector3(0, 1.2f, 0);
            scan.AddComponent<BoxCollider>().isTrigger = true;
            var sn = scan.AddComponent<ScanNodeProperties>();
            sn.headerText = "Creeper"; sn.subText = "Ssssss..."; sn.nodeType = 1;
            sn.minRange = 1; sn.maxRange = 30; sn.creatureScanID = -1;

            type.enemyPrefab = prefab;
            var terminalNode = ScriptableObject.CreateInstance<TerminalNode>();
            terminalNode.name = "CreeperFile"; terminalNode.creatureName = "Creepers";
            terminalNode.clearPreviousText = true; terminalNode.maxCharactersToType = 35;
            terminalNode.displayText =
                "CREEPERS\n\nSigurd's danger level: 60%\n\n" +
                "Green, blocky, legless-looking quadrupeds native to 64 Overworld. They make no sound while walking, which is the problem.\n\n" +
                "When one gets close, it hisses for about a second and a half and then detonates. Running away while it hisses makes it lose interest. Three hits with a shovel will also do.\n\n" +
                "They are mostly seen at night. They do not seem to enjoy being looked at, but they do not care either.\n\n";
            var tk = ScriptableObject.CreateInstance<TerminalKeyword>();
            tk.name = "CreeperKeyword"; tk.word = "creepers";
            // Registered with rarity 0, no level types and as an outside spawn, together with the
            // terminal entry and its keyword.
            Enemies.RegisterEnemy(type, 0, LevelTypes.None, SpawnType.Outside, terminalNode, tk);
            return type;
        }

        static AudioSource Audio(Transform parent, string name, float max)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false); go.transform.localPosition = Vector3.up * 1.2f;
            var a = go.AddComponent<AudioSource>();
            a.playOnAwake = false; a.spatialBlend = 1f;
            // Linear rolloff: full volume within 2 m, silent beyond max (20 m for effects, 28 m
            // for the voice).
            a.rolloffMode = AudioRolloffMode.Linear; a.minDistance = 2f; a.maxDistance = max;
            a.dopplerLevel = 0f;
            return a;
        }
    }
}
