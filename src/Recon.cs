/*
 * Writes a text snapshot of the current moon scene for comparison with another moon. It starts
 * with settings read from StartOfRound and the 32 layer names. Extra then adds shaders, the
 * outside navmesh, volumes, materials, the planet prefab and weather, and Dump adds the full
 * hierarchy. Describe turns each component into a short tag and is shared by Dump and the planet
 * listing.
 */
using System.IO;
using System.Linq;
using System.Text;
using MinecraftMoon.World;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace MinecraftMoon;

/// <summary>
/// Décrit la scène d'une lune dans un fichier texte : réglages du jeu, navmesh, volumes,
/// matériaux, météo et hiérarchie, pour comparer avec une lune vanilla.
/// </summary>
internal static class Recon
{
    public static void DumpScene(Scene scene, string file)
    {
        var sb = new StringBuilder();
        var sor = StartOfRound.Instance;
        sb.AppendLine("Scene " + scene.name);
        // Without a StartOfRound the game-settings block is skipped and only the scene name is
        // written.
        if (sor != null)
        {
            // The null-conditionals keep a missing landing point or parent from throwing; the line
            // then shows empty values.
            sb.AppendLine($"shipLandingPosition {sor.shipLandingPosition?.position} parent={sor.shipLandingPosition?.parent?.name}");
            sb.AppendLine($"elevator {sor.elevatorTransform?.position}");
            sb.AppendLine("footstep tags: " + string.Join(",", sor.footstepSurfaces.Select(f => f.surfaceTag)));
            sb.AppendLine("natural tags: " + string.Join(",", sor.naturalSurfaceTags));
            for (int i = 0; i < sor.levels.Length; i++)
                sb.AppendLine($"level {i}: {sor.levels[i].PlanetName} scene={sor.levels[i].sceneName} id={sor.levels[i].levelID} risk={sor.levels[i].riskLevel}");
        }
        // Unity has 32 layers; unnamed layers print as an empty name after the colon.
        for (int i = 0; i < 32; i++) sb.Append($"{i}:{LayerMask.LayerToName(i)} ");
        sb.AppendLine();

        // Tout ce qui ne se voit pas dans la hiérarchie, là où les lunes divergent.
        try { Extra(sb); } catch (System.Exception e) { sb.AppendLine("Extra: " + e); }

        // Each root is walked recursively, two spaces of indent per level.
        foreach (var root in scene.GetRootGameObjects()) Dump(root.transform, 0, sb);

        // Overwrites any file already at that path.
        File.WriteAllText(file, sb.ToString());
        Plugin.Log.LogInfo("Recon : " + file);
    }

    private static void Extra(StringBuilder sb)
    {
        // Les shaders dont on a besoin : sont-ils chargés ?
        foreach (var n in new[] { "HDRP/Lit", "HDRP/Unlit", "Hidden/HDRP/Sky/GradientSky", "Hidden/HDRP/Sky/PbrSky", "HDRP/LayeredLit", "Shader Graphs/Water" })
            sb.AppendLine("Shader " + n + ": " + (Shader.Find(n) != null));

        // Le navmesh extérieur.
        var nav = GameObject.FindGameObjectWithTag("OutsideLevelNavMesh");
        // Stays null when no object has the tag or it has no NavMeshSurface, and then no navmesh
        // line is written.
        var nms = nav != null ? nav.GetComponent<Unity.AI.Navigation.NavMeshSurface>() : null;
        if (nms != null)
            sb.AppendLine("NavMeshSurface collect=" + nms.collectObjects + " geom=" + nms.useGeometry
                + " layers=" + nms.layerMask.value + " agent=" + nms.agentTypeID + " area=" + nms.defaultArea
                + " size=" + nms.size + " center=" + nms.center
                + " overrideVoxel=" + nms.overrideVoxelSize + " voxel=" + nms.voxelSize
                + " tile=" + nms.overrideTileSize + "/" + nms.tileSize);

        // Les Volumes de la scène telle qu'elle est maintenant, avec les valeurs.
        foreach (var v in Object.FindObjectsOfType<Volume>())
        {
            sb.AppendLine("Volume " + v.name + " global=" + v.isGlobal + " prio=" + v.priority + " weight=" + v.weight
                + " profile=" + v.sharedProfile?.name);
            // A volume without a profile gets only its header line.
            if (v.sharedProfile == null) continue;
            foreach (var c in v.sharedProfile.components)
            {
                sb.Append("   " + c.GetType().Name + " active=" + c.active + ":");
                // Only parameters with overrideState set are listed. Their value is read through
                // reflection on a property named "value" because the parameter's generic type
                // varies; any exception there prints "?".
                foreach (var p in c.parameters.Where(p => p.overrideState))
                {
                    string val;
                    try { val = p.GetType().GetProperty("value")?.GetValue(p)?.ToString(); } catch { val = "?"; }
                    sb.Append(" [" + FieldName(c, p) + "=" + val + "]");
                }
                sb.AppendLine();
            }
        }

        // Les matériaux chargés, avec leurs keywords.
        foreach (var m in Resources.FindObjectsOfTypeAll<Material>()
            .Where(m => m.shader != null).OrderBy(m => m.shader.name))
        {
            var kws = m.shaderKeywords;
            // Le détail : un Lit qui est en fait cutout (ou double face) est un autre matériau pour le GPU, pas une variante cosmétique.
            if (m.shader.name.StartsWith("HDRP/Lit") && !kws.Any(k => k.Contains("ALPHATEST") || k.Contains("TRANSPARENT") || k.Contains("DOUBLESIDED")))
                continue;
            sb.AppendLine("Mat " + m.name + " | " + m.shader.name + " | q=" + m.renderQueue + " | " + string.Join(",", kws));
        }

        // La planète : le prefab du premier niveau.
        var lvl = StartOfRound.Instance.levels[0];
        if (lvl.planetPrefab != null)
            foreach (var t in lvl.planetPrefab.GetComponentsInChildren<Transform>(true))
                sb.AppendLine("Planet " + t.name + " local=" + t.localPosition + " scale=" + t.localScale + " "
                    + string.Join(" ", t.GetComponents<Component>().Where(c => c != null && !(c is Transform)).Select(Describe))
                    + (t.GetComponent<MeshFilter>() ? " mesh=" + t.GetComponent<MeshFilter>().sharedMesh?.name : ""));

        var tod = TimeOfDay.Instance;
        sb.AppendLine("TimeOfDay sunAnimator=" + tod.sunAnimator?.name + " sunIndirect=" + tod.sunIndirect?.name
            + " sunDirect=" + tod.sunDirect?.name);
        foreach (var we in tod.effects)
            sb.AppendLine("Weather effect " + we.name + " obj=" + we.effectObject?.name
                + " perm=" + we.effectPermanentObject?.name + " lerp=" + we.lerpPosition);
        foreach (var w in lvl.randomWeathers)
            sb.AppendLine("Exp weather " + w.weatherType + " v1=" + w.weatherVariable + " v2=" + w.weatherVariable2);

        // Les sons d'ambiance du niveau.
        sb.AppendLine("ambience: " + lvl.levelAmbienceClips?.name);
    }

    /// <summary>
    /// Returns the name of the public instance field of owner that holds this exact parameter
    /// object. The comparison is by reference, since both sides are typed object. If no field
    /// matches, it returns "?".
    /// </summary>
    private static string FieldName(object owner, object param)
    {
        foreach (var f in owner.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            if (f.GetValue(owner) == param) return f.Name;
        return "?";
    }

    private static void Dump(Transform t, int depth, StringBuilder sb)
    {
        var comps = t.GetComponents<Component>().Where(c => c != null && !(c is Transform)).Select(Describe);
        sb.Append(' ', depth * 2).Append(t.gameObject.activeSelf ? "" : "[off] ").Append(t.name)
          .Append(" tag=").Append(t.tag).Append(" layer=").Append(LayerMask.LayerToName(t.gameObject.layer))
          .Append(" pos=").Append(t.position).Append(' ').AppendLine(string.Join(" ", comps));

        // From depth 8 on, children are only counted, not listed; for example, a node at depth 8
        // with 5 children prints "... 5 enfants".
        if (depth > 7 && t.childCount > 0) { sb.Append(' ', depth * 2 + 2).AppendLine("... " + t.childCount + " enfants"); return; }
        int n = 0;
        foreach (Transform c in t)
        {
            // The test reads n before incrementing, so children 0 to 60 (61 in all) are dumped; at
            // the 62nd the total is printed and the loop stops.
            if (n++ > 60) { sb.Append(' ', depth * 2 + 2).AppendLine("... " + t.childCount + " enfants au total"); break; }
            Dump(c, depth + 1, sb);
        }
    }

    /// <summary>
    /// Cases are tried in order and the first match wins. Every Collider subtype prints under its
    /// own type name, and anything unmatched prints only its type name.
    /// </summary>
    private static string Describe(Component c) => c switch
    {
        MeshRenderer m => "MeshRenderer(" + m.sharedMaterial?.name + "/" + m.sharedMaterial?.shader?.name + ")",
        Light l => $"Light({l.type},{l.intensity},{l.range})",
        Terrain terr => $"Terrain({terr.terrainData?.size})",
        EntranceTeleport et => $"EntranceTeleport(id={et.entranceId},toBuilding={et.isEntranceToBuilding},point={et.entrancePoint?.position})",
        Collider col => $"{c.GetType().Name}(trig={col.isTrigger})",
        AudioSource a => "Audio(" + a.clip?.name + ")",
        _ => c.GetType().Name,
    };
}
