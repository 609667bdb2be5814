/*
 * Runs an unattended end-to-end pass from one coroutine. Start clicks through the launch and main
 * menus, hosts an offline lobby, switches to the moon and starts the round. It then teleports the
 * local player to fixed ground spots and to named points of the built voxel world, saving
 * screenshots into a folder it empties first. Along the way it spawns every mod item, probes a
 * one-block step with NavMesh paths and a scripted walk, and spawns a creeper to watch it fuse and
 * explode. OnLog gathers Unity errors for the summary, while LateUpdate refills health whenever
 * the immortal flag is set. Both Fail and the normal end print the summary and quit.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using MinecraftMoon.Items;
using MinecraftMoon.World;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace MinecraftMoon;

/// <summary>
/// Test automatique de bout en bout : le mod se lance seul, crée une partie hors-ligne, prend
/// le contrôle de notre lune, y fait apparaître les objets et un creeper, observe et photographie
/// chaque endroit, puis quitte en écrivant un résumé.
/// </summary>
internal class AutoTestDriver : MonoBehaviour
{
    /// <summary>
    /// Set to true as soon as Start runs and never cleared in this class.
    /// </summary>
    internal static bool Active;
    internal static void Log(string s) => Plugin.Log.LogInfo($"[AutoTest] {s}");

    /// <summary>
    /// Start deletes every file in this folder before the run, so screenshots and scene dumps from
    /// an earlier run are lost.
    /// </summary>
    internal static string ShotDir => Path.Combine(Paths.ConfigPath, "MinecraftMoon", "autotest");
    private string shotDir;
    /// <summary>
    /// Instance field looked up by name on the player controller; if GetField finds nothing it is
    /// null, and Look then only sets the camera angle.
    /// </summary>
    private static readonly System.Reflection.FieldInfo CameraUp = typeof(PlayerControllerB)
        .GetField("cameraUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

    /// <summary>
    /// Each entry keeps only the first line of the message and of the stack trace.
    /// </summary>
    private readonly List<string> errors = new();

    /// <summary>
    /// Error collection only happens while this component is enabled.
    /// </summary>
    private void OnEnable() => Application.logMessageReceived += OnLog;
    private void OnDisable() => Application.logMessageReceived -= OnLog;

    private void OnLog(string message, string stack, LogType type)
    {
        // Warnings, asserts and plain logs are ignored; a null stack is treated as empty.
        if (type == LogType.Exception || type == LogType.Error)
            errors.Add($"{message.Split('\n')[0]} @ {(stack ?? "").Split('\n')[0]}");
    }

    /// <summary>
    /// True only during the creeper phase, so the explosion can be watched without dying;
    /// damageTaken adds up what was refilled.
    /// </summary>
    private bool immortal;
    private int damageTaken;

    private void LateUpdate()
    {
        var p = StartOfRound.Instance?.localPlayerController;
        if (!immortal || p == null) return;
        // Example: health at 70 adds 30 to damageTaken and puts health back to 100, checked every
        // frame after Update.
        if (p.health < 100) { damageTaken += 100 - p.health; p.health = 100; }
    }

    private IEnumerator Shot(PlayerControllerB me, string name, Vector3 pos, Vector3? lookAt)
    {
        // The 0.3 s pause lets the teleport settle before the first aim.
        me.TeleportPlayer(pos, false, 0f, false, true);
        yield return new WaitForSeconds(.3f);
        if (lookAt.HasValue) Look(me, lookAt.Value);
        yield return new WaitForSeconds(1.2f);            // le ciel et les reflets se rafraîchissent
        if (lookAt.HasValue) Look(me, lookAt.Value);      // la correction du joueur peut annuler la première visée
        // Capture itself waits for the end of the frame, so the image shows the final aim.
        yield return Capture(name);
    }

    private static void Look(PlayerControllerB me, Vector3 target)
    {
        // Direction is measured from the camera, not the body, so pitch is correct at eye height.
        var d = target - me.gameplayCamera.transform.position;
        var flat = new Vector3(d.x, 0, d.z);
        // A target almost straight above or below (under 0.1 units away horizontally) would give a
        // near-zero LookRotation input, so no aim is applied.
        if (flat.sqrMagnitude < .01f) return;
        me.thisPlayerBody.rotation = Quaternion.LookRotation(flat);
        // Negative because a positive X rotation tilts a Unity camera down. Example: a target 10
        // up and 10 away gives Atan2 = 45°, so up = -45 and the camera looks 45° upward.
        float up = -Mathf.Atan2(d.y, flat.magnitude) * Mathf.Rad2Deg;
        // The same pitch is written into the controller's stored field and onto the camera, so the
        // two agree.
        CameraUp?.SetValue(me, up);
        me.gameplayCamera.transform.localEulerAngles = new Vector3(up, 0, 0);
    }

    private IEnumerator Capture(string name)
    {
        // Capturing after rendering finishes takes the fully drawn frame; the 0.4 s pause spaces
        // out consecutive shots.
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(Path.Combine(shotDir, name + ".png"));
        Log($"Capture : {name}.png");
        yield return new WaitForSeconds(.4f);
    }

    // Le menu principal est trouvable dès son premier image, mais ses champs (lobbyNameInputField
    // entre autres) sont renseignés dans Start() — d'où les critères explicites.
    private static MenuManager MainMenu()
        => FindObjectsOfType<MenuManager>().FirstOrDefault(m => !m.isInitScene && m.lobbyNameInputField != null);

    /// <summary>
    /// Polls cond every 0.5 s until it is true or the timeout runs out, and reports nothing on
    /// timeout, so callers check their own result afterwards. Time is counted in steps of 0.5 s, so
    /// a timeout of 90 allows at most 180 checks.
    /// </summary>
    private static IEnumerator WaitFor(System.Func<bool> cond, float timeout)
    {
        float t = 0;
        while (t < timeout)
        {
            bool done = false;
            // An exception, such as a singleton that is not created yet, counts as not done rather
            // than ending the coroutine.
            try { done = cond(); } catch { }
            if (done) yield break;
            t += .5f;
            yield return new WaitForSeconds(.5f);
        }
    }

    /// <summary>Position sur le sol lunaire, relevée de <paramref name="up"/>.</summary>
    internal static Vector3 Ground(float x, float z, float up = .2f) => new(x, MoonBuilder.GroundY(x, z) + up, z);

    /// <summary>
    /// Application.Quit does not stop the coroutine, so every caller does a yield break right after
    /// Fail.
    /// </summary>
    private void Fail(string why)
    {
        Log($"ÉCHEC : {why}");
        Summary();
        Application.Quit();
    }

    private void Summary()
    {
        Log("===== RÉSUMÉ =====");
        // The count includes duplicates, while the list shows at most 15 distinct entries.
        Log(errors.Count == 0 ? "Aucune erreur." : $"{errors.Count} erreur(s) : {string.Join(" | ", errors.Distinct().Take(15))}");
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine; each numbered step waits on the game before
    /// going on.
    /// </summary>
    private IEnumerator Start()
    {
        Active = true;
        shotDir = ShotDir;
        Directory.CreateDirectory(shotDir);
        // Cleared before the run so the folder only holds this run's output.
        foreach (var f in Directory.GetFiles(shotDir)) File.Delete(f);
        Log("Démarrage du test automatique.");

        // 1. Menu principal
        yield return WaitFor(() => FindObjectOfType<PreInitSceneScript>() != null || MainMenu() != null, 90f);
        // The launch screen can come before the main menu; when present, option false is chosen
        // after 2 s, then the real menu is awaited.
        var init = FindObjectOfType<PreInitSceneScript>();
        if (init != null) { yield return new WaitForSeconds(2f); init.ChooseLaunchOption(false); }
        MenuManager menu = null;
        // The lambda assigns menu, so on success it holds the instance the condition found; on
        // timeout it stays null and the run fails.
        yield return WaitFor(() => (menu = MainMenu()) != null, 120f);
        if (menu == null) { Fail("menu principal introuvable"); yield break; }
        yield return new WaitForSeconds(3f);

        // 2. Héberger une partie hors-ligne (sans Steam)
        GameNetworkManager.Instance.currentSaveFileName = "LCMinecraftAutoTest";
        // The host dialog needs a moment to open before the lobby name is filled and confirmed.
        menu.ClickHostButton();
        yield return new WaitForSeconds(1f);
        menu.lobbyNameInputField.text = "MinecraftAutoTest";
        menu.ConfirmHostButton();

        // 3. Attendre dans le vaisseau
        yield return WaitFor(() => StartOfRound.Instance != null && StartOfRound.Instance.localPlayerController != null
                                   && StartOfRound.Instance.inShipPhase && StartOfRound.Instance.fullyLoadedPlayers.Count > 0, 120f);
        // Only a missing StartOfRound fails here; if the ship phase is not reached within 120 s
        // but the instance exists, the run goes on.
        if (StartOfRound.Instance == null) { Fail("vaisseau non chargé"); yield break; }
        yield return new WaitForSeconds(4f);

        // 4. Aller sur notre lune et atterrir
        var sor = StartOfRound.Instance;
        // A negative setting means the index the moon registered under. The level is only switched
        // when the index is in range and differs from the current one; otherwise the current level
        // is kept.
        int level = Plugin.AutoTestLevel.Value;
        if (level < 0) level = MoonRegistry.LevelIndex;
        if (level >= 0 && level < sor.levels.Length && sor.currentLevelID != level)
        {
            sor.ChangeLevel(level);
            // ArriveAtLevel follows ChangeLevel, and 2 s are given before the level's data is
            // read.
            sor.ArriveAtLevel();
            yield return new WaitForSeconds(2f);
        }
        Log($"Lune : {sor.currentLevel.PlanetName} ({sor.currentLevel.sceneName}), météo {sor.currentLevel.currentWeather}.");
        // Cleared after the log line, so the log still shows the original weather.
        if (Plugin.AutoTestClearWeather.Value) sor.currentLevel.currentWeather = LevelWeatherType.None;
        var lever = FindObjectOfType<StartMatchLever>();
        // The lever is driven from code: its flags are set, then StartGame is called directly.
        lever.singlePlayerEnabled = true;
        lever.leverHasBeenPulled = true;
        lever.StartGame();
        // Waits for landing and dungeon generation together, but the failure check below only
        // looks at landing.
        yield return WaitFor(() => sor.shipHasLanded && RoundManager.Instance.dungeonCompletedGenerating, 240f);
        if (!sor.shipHasLanded) { Fail("le vaisseau n'a pas atterri"); yield break; }
        Log("Atterri.");
        yield return new WaitForSeconds(3f);

        // 5. Relevé de la scène
        var scene = SceneManager.GetSceneByName(sor.currentLevel.sceneName);
        // The scene dump is written into the screenshot folder, under a name taken from the scene.
        if (Plugin.DumpScene.Value) Recon.DumpScene(scene, Path.Combine(shotDir, $"scene_{sor.currentLevel.sceneName}.txt"));

        // 6. Visites
        var player = sor.localPlayerController;
        var rm = RoundManager.Instance;
        // The outside node array is refreshed before the counts are logged; a null array prints as
        // empty.
        rm.GetOutsideAINodes(false);
        Log($"Nœuds IA extérieurs : {rm.outsideAINodes?.Length}, intérieurs : {rm.insideAINodes?.Length}.");
        var entrances = FindObjectsOfType<EntranceTeleport>();
        foreach (var e in entrances) Log($"Entrée id={e.entranceId} versBâtiment={e.isEntranceToBuilding} pos={e.transform.position} point={e.entrancePoint?.position}");

        // Everything from here through the creeper needs the built world; the entrance checks
        // further down run either way.
        if (MoonBuilder.Built && MoonBuilder.World != null)
        {
            var p = MoonBuilder.World.Points;
            var ship = sor.shipLandingPosition.position + Vector3.up * 2;

            var tod = TimeOfDay.Instance;

            // Quick mode skips the sky, place and day-cycle shots; items, step probe and creeper
            // still run.
            if (!Plugin.AutoTestQuick.Value)
            {
                // Three exposure levels of the same view give files named 00_ciel_ev0.0,
                // 00_ciel_ev1.5 and 00_ciel_ev3.0; the override is cleared afterwards.
                foreach (var ev in new[] { 0f, 1.5f, 3f })
                {
                    SkyController.ExposureOverride = ev;
                    yield return Shot(player, $"00_ciel_ev{ev:0.0}", Ground(-14, -6, .2f), Ground(-60, 30, 6f));
                }
                SkyController.ExposureOverride = null;

                yield return Shot(player, "01_vaisseau", Ground(-34, 6, .2f), ship);

                yield return Shot(player, "02_vers_montagne", Ground(-16, -4, .2f), Ground(-80, 50, 10));
                yield return Shot(player, "03_vers_lac", Ground(20, 4, .2f), Ground(74, 40, 0f));
                yield return Shot(player, "04_mine", p["mine_mouth"], p["mine_mouth_look"]);
                yield return Shot(player, "05_portail", p["portal_view"], p["portal_look"]);
                yield return Shot(player, "06_village", p["village_view"], p["village_look"]);
                yield return Shot(player, "07_village_centre", p["village"], p["village_look"]);
                yield return Shot(player, "08_pyramide", p["pyramid_view"], p["pyramid_look"]);
                yield return Shot(player, "09_pyramide_salle", p["pyramid_inside"], p["pyramid_inside_look"]);
                yield return Shot(player, "10_grotte", p["cave"], p["cave_look"]);
                // Stands 3 units toward -z from the cave mouth, so the opening is in frame.
                yield return Shot(player, "11_grotte_entree", p["cave_mouth"] + Vector3.back * 3, p["cave_look"]);
                yield return Shot(player, "12_foret", Ground(40, 90, .2f), Ground(40, 120, 4));
                yield return Shot(player, "13_sommet", Ground(-98, 60, .5f), ship);

                // Cycle de la journée
                tod.globalTime = tod.totalTime * .7f;
                yield return new WaitForSeconds(2f);
                yield return Shot(player, "14_coucher", Ground(-14, -6, .2f), Ground(-60, 30, 6f));
                tod.globalTime = tod.totalTime * .93f;
                yield return new WaitForSeconds(2f);
                yield return Shot(player, "15_nuit_village", p["village_view"], p["village_look"]);
                yield return Shot(player, "16_nuit_mine", p["mine_mouth"], p["mine_mouth_look"]);
                tod.globalTime = tod.totalTime * .2f;
                yield return new WaitForSeconds(1f);
            }

            // Tous les objets du mod, posés en ligne avec leur valeur maximale.
            var refs = new List<NetworkObjectReference>();
            // Kept parallel to refs, one value per spawned item, for the single sync call below.
            var values = new List<int>();
            for (int i = 0; i < McItems.All.Count; i++)
            {
                var def = McItems.All[i];
                // Items go in a row along z, 0.9 apart from z = -8; item 3 lands at z = -5.3,
                // raised by the item's own vertical offset.
                var pos = Ground(-22, -8 + i * .9f, def.Item.verticalOffset);
                var go = Object.Instantiate(def.Item.spawnPrefab, pos, Quaternion.Euler(def.Item.restingRotation));
                go.GetComponent<GrabbableObject>().fallTime = 0f;
                go.GetComponent<NetworkObject>().Spawn(false);
                // The value is set on the host here and sent to all clients in one call after the
                // loop.
                go.GetComponent<GrabbableObject>().SetScrapValue(def.Max);
                refs.Add(go.GetComponent<NetworkObject>());
                values.Add(def.Max);
            }
            RoundManager.Instance.SyncScrapValuesClientRpc(refs.ToArray(), values.ToArray());

            MusicDisc disc = null;
            // If several items carry a MusicDisc, the last one found is used.
            foreach (var r in refs)
                if (r.TryGet(out var no) && no.GetComponent<MusicDisc>() != null)
                    disc = no.GetComponent<MusicDisc>();
            if (disc != null)
            {
                // The AudioSource is checked 0.5 s after activation; the clip length is rounded to
                // whole seconds in the log.
                disc.ItemActivate(true, true);
                yield return new WaitForSeconds(.5f);
                var audio = disc.GetComponent<AudioSource>();
                Log($"Disque de musique : lecture={audio.isPlaying} ({audio.clip?.length:0} s)");
            }
            // The camera stands 2.5 units toward +x of the row and looks across it at z = -2.5.
            yield return Shot(player, "17_objets", Ground(-19.5f, -2.5f, .2f), Ground(-22, -2.5f, 0f));

            // Marches, falaises et obstacles auto-franchissables
            var w = MoonBuilder.World;
            bool found = false;
            // Scans the block columns between world x -40 and -10 and z 0 and 30, converted by BX
            // and BZ. Both loops test found, so the scan stops at the first match.
            for (int x = VoxelWorld.BX(-40); x < VoxelWorld.BX(-10) && !found; x++)
            for (int z = VoxelWorld.BZ(0); z < VoxelWorld.BZ(30) && !found; z++)
            {
                // Une colonne d'un bloc avec à côté une d'un bloc de plus haut : la case de départ
                // est plane, et le stepOffset doit décider tout seul de monter sur l'autre colonne.
                int top = w.TopSolid(x, z, true);
                int hi = w.TopSolid(x + 1, z, true);
                // Match rule: the column at x+1 is exactly one block higher, air is above both
                // tops, and column x-1 is solid at the same height. Example: top = 5 and hi = 6
                // qualifies if block (x-1, 5) is solid.
                if (hi != top + 1 || w.Get(x, top + 1, z) != B.Air || w.Get(x + 1, hi + 1, z) != B.Air
                    || w.Get(x - 1, top, z) == B.Air) continue;
                found = true;
                // The player is placed on the flat x-1 column, just above it, facing the step.
                player.TeleportPlayer(VoxelWorld.StandOn(x - 1, top, z) + Vector3.up * .05f, false, 0f, false, true);

                // Du même côté que la marche, on mesure le chemin vers le haut et sur le plat.
                foreach (var (a, b, nom) in new (Vector3 a, Vector3 b, string nom)[]
                {
                    (VoxelWorld.StandOn(x - 1, top, z), VoxelWorld.StandOn(x + 2, hi, z), "marche"),
                    (VoxelWorld.StandOn(x - 1, top, z), VoxelWorld.StandOn(x - 1, top, z) + Vector3.left * 4, "plat"),
                })
                {
                    var path = new NavMeshPath();
                    // Both points are snapped to the NavMesh within 2 units over all areas. Return
                    // values are not checked; the log line shows the snapped positions and path
                    // status.
                    NavMesh.SamplePosition(a, out var na, 2f, -1); NavMesh.SamplePosition(b, out var nb, 2f, -1);
                    NavMesh.CalculatePath(na.position, nb.position, -1, path);
                    Log($"Chemin {nom} : {a} -> {b} : {na.position}/{nb.position} {path.status} {path.corners.Length} coins");
                }
            }
            yield return new WaitForSeconds(.5f);
            // Measured even when no step was found, so the walk and log still run on whatever
            // ground the player is on.
            var startY = player.transform.position.y;

            // Vu de profil pour voir à quel rythme descend le stepOffset sur la marche.
            player.thisPlayerBody.rotation = Quaternion.LookRotation(Vector3.right);
            var startX = player.transform.position.x;
            // Set only during the scripted walk and cleared right after it.
            AutoStep.TestDirection = Vector3.right;
            // 60 frames at 4 units/s toward +x, about 4 units at 60 fps; the small downward push
            // keeps the controller in contact with the ground.
            for (int i = 0; i < 60; i++)
            {
                player.thisController.Move(Vector3.right * 4 * Time.deltaTime + Vector3.down * .02f);
                yield return null;
            }
            AutoStep.TestDirection = null;
            Log($"   x {startX:0.00} -> {player.transform.position.x:0.00}");
            Log($"Marche d'un bloc : trouvée={found}, hauteur {startY:0.00} -> {player.transform.position.y:0.00} (stepOffset {player.thisController.stepOffset:0.00})");

            // Le creeper, jeté sur la falaise pour lui laisser un passage à franchir.
            var spot = Ground(-30, 12, .1f);
            // The returned reference is resolved only after 0.5 s, once the network object exists.
            var spawned = RoundManager.Instance.SpawnEnemyGameObject(spot, 0, -1, Plugin.CreeperType);
            NetworkObject cno = null; CreeperAI creeperAI = null;
            yield return new WaitForSeconds(.5f);
            creeperAI = spawned.TryGet(out cno) ? cno.GetComponent<CreeperAI>() : null;
            // Also counts every live creeper, to spot extra or missing spawns.
            Log($"Creeper de test : objet={(cno != null ? cno.name : "null")} ai={creeperAI != null} actifs={RoundManager.Instance.SpawnedEnemies.Count(e => e is CreeperAI)}");

            if (creeperAI == null) Log("ÉCHEC : creeper non apparu");
            else
            {
                immortal = true;
                player.TeleportPlayer(Ground(-30, 4, .1f), false, 0f);
                yield return new WaitForSeconds(.2f);

                // Il repère le joueur tout seul et monte sur la falaise par lui-même.
                for (int i = 0; i < 4; i++)
                {
                    Look(player, creeperAI.transform.position + Vector3.up);
                    yield return new WaitForSeconds(.25f);
                }
                yield return Capture("18_creeper");
                string states = "";
                float t0 = Time.time;
                // Waits up to 20 s for the Fuse state, re-aiming every 0.2 s; Unity's null check
                // also ends the loop if the creeper is destroyed.
                while (Time.time - t0 < 20f && creeperAI != null && creeperAI.currentBehaviourStateIndex != CreeperAI.Fuse)
                {
                    yield return new WaitForSeconds(.2f);
                    if (creeperAI != null) Look(player, creeperAI.transform.position + Vector3.up);
                }
                // Records the state reached when the wait ends, whether Fuse or the timeout.
                if (creeperAI != null) states += CreeperAI.StateNames[creeperAI.currentBehaviourStateIndex];
                yield return new WaitForSeconds(.6f);
                yield return Capture("19_creeper_mèche");

                // On s'éloigne, puis on revient près de lui dès qu'il est en mèche pour le voir exploser.
                if (creeperAI != null) player.TeleportPlayer(player.transform.position + (player.transform.position - creeperAI.transform.position).normalized * 10f, false, 0f, false, true);
                yield return new WaitForSeconds(1.5f);
                if (creeperAI != null) states += " -> " + CreeperAI.StateNames[creeperAI.currentBehaviourStateIndex];
                t0 = Time.time;
                bool returned = false;
                // Up to 25 s for death; on the first Fuse seen, the player jumps back to 4.5 units
                // from the creeper, and returned makes this happen once.
                while (Time.time - t0 < 25f && creeperAI != null && !creeperAI.isEnemyDead)
                {
                    if (!returned && creeperAI.currentBehaviourStateIndex == CreeperAI.Fuse)
                    {
                        returned = true;
                        player.TeleportPlayer(creeperAI.transform.position + (player.transform.position - creeperAI.transform.position).normalized * 4.5f, false, 0f, false, true);
                    }
                    yield return new WaitForSeconds(.1f);
                }
                // A destroyed creeper counts as an explosion, just like a dead one.
                states += creeperAI == null || creeperAI.isEnemyDead ? " -> Boom" : " -> (pas d'explosion)";
                Log($"Creeper : {states}, dégâts subis : {damageTaken}");
                immortal = false;
            }
        }
        else
        {
            Log("ÉCHEC : le monde Minecraft n'a pas été construit !");
        }

        // Entrée, sortie puis portail
        var main = entrances.FirstOrDefault(e => e.entranceId == 0 && e.isEntranceToBuilding);
        if (main != null)
        {
            // Stands on the door's entrance point, then faces the door before the photo.
            player.TeleportPlayer(main.entrancePoint.position);
            yield return new WaitForSeconds(1f);
            Look(player, main.transform.position);
            yield return Capture("20_devant_entree");
            main.TeleportPlayer();
            yield return new WaitForSeconds(2f);
            Log($"Dans l'installation : {player.isInsideFactory} pos={player.transform.position}");
            yield return Capture("21_interieur");
            var exit = entrances.FirstOrDefault(e => e.entranceId == 0 && !e.isEntranceToBuilding);
            if (exit != null) { exit.TeleportPlayer(); yield return new WaitForSeconds(2f); Log($"Ressorti : dehors={!player.isInsideFactory} pos={player.transform.position}"); yield return Capture("22_ressorti"); }
            var portal = entrances.FirstOrDefault(e => e.entranceId == 1 && e.isEntranceToBuilding);
            if (portal != null) { portal.TeleportPlayer(); yield return new WaitForSeconds(2f); Log($"Par le portail : dedans={player.isInsideFactory} pos={player.transform.position}"); yield return Capture("23_portail_interieur"); }
        }
        else Log("Pas d'entrée principale !");

        // Normal end: same summary as Fail, with 2 s left for the log to be written before
        // quitting.
        Summary();
        yield return new WaitForSeconds(2f);
        Application.Quit();
    }
}
