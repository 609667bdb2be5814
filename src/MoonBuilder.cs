using System.Collections.Generic;
using System.Diagnostics;
using MinecraftMoon.Items;
using MinecraftMoon.World;
using Unity.AI.Navigation;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace MinecraftMoon;

/// <summary>
/// Builds the voxel world in the moon's scene when it loads, and drops it when the scene goes.
/// </summary>
internal static class MoonBuilder
{
    /// <summary>Side of a chunk in columns; every chunk spans the full height.</summary>
    const int Chunk = 16;

    internal static VoxelWorld World;
    internal static bool Built;
    static string builtScene;

    /// <summary>The current level is this moon.</summary>
    internal static bool IsOurLevel => StartOfRound.Instance != null && MoonRegistry.Level != null
                                       && StartOfRound.Instance.currentLevel == MoonRegistry.Level;

    internal static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!IsOurLevel || scene.name != MoonRegistry.Level.sceneName) return;
        Plugin.Log.LogInfo($"Construction de {MoonRegistry.PlanetName}…");
        var sw = Stopwatch.StartNew();
        World = Generator.Generate(Plugin.WorldSeed.Value);

        var root = new GameObject("MinecraftWorld");
        SceneManager.MoveGameObjectToScene(root, scene);

        // Le paysage du modèle disparaît sous le nôtre.
        foreach (var t in Object.FindObjectsOfType<Terrain>())
            if (t.gameObject.scene.handle == scene.handle) t.gameObject.SetActive(false);

        int meshes = 0, boxes = 0;
        for (int cx = 0; cx < VoxelWorld.SX; cx += Chunk)
            for (int cz = 0; cz < VoxelWorld.SZ; cz += Chunk)
            {
                var chunk = new GameObject($"Chunk_{cx / Chunk}_{cz / Chunk}");
                chunk.transform.SetParent(root.transform, false);
                meshes += ChunkMeshes(chunk.transform, cx, cz);
                boxes += ChunkColliders(chunk.transform, cx, cz);
            }

        Decorations.Build(root.transform, World);

        foreach (var b in World.LavaZones)
            Zone(root.transform, "Lava", b).AddComponent<LavaTrigger>();
        foreach (var b in World.WaterZones)
        {
            var q = Zone(root.transform, "Water", b).AddComponent<QuicksandTrigger>();
            q.isWater = true;
            q.movementHinderance = 1.5f;
            q.sinkingSpeedMultiplier = 0f;
            q.audioClipIndex = 0;
        }

        // Entrée principale (id 0) et sortie de secours (id 1), côté extérieur seulement.
        foreach (var e in Object.FindObjectsOfType<EntranceTeleport>())
        {
            if (!e.isEntranceToBuilding || e.gameObject.scene.handle != scene.handle || e.entranceId > 1) continue;
            string key = e.entranceId == 0 ? "main_entrance" : "fire_exit";
            e.transform.SetPositionAndRotation(World.Points[key], World.Rotations[key]);
            if (e.entrancePoint != null)
                e.entrancePoint.SetPositionAndRotation(World.Points[key + "_exit"], World.Rotations[key + "_exit"]);
        }

        // Nœuds IA posés sur le nouveau sol, gardés dans les bornes du monde.
        foreach (var node in GameObject.FindGameObjectsWithTag("OutsideAINode"))
        {
            Vector3 p = node.transform.position;
            float x = Mathf.Clamp(p.x, VoxelWorld.Min + 1, VoxelWorld.Max - 1), z = Mathf.Clamp(p.z, VoxelWorld.Min + 1, VoxelWorld.Max - 1);
            node.transform.position = new Vector3(x, GroundY(x, z) + 0.2f, z);
        }
        GameObject.FindGameObjectWithTag("OutsideLevelNavMesh")?.GetComponent<NavMeshSurface>()?.BuildNavMesh();

        root.AddComponent<AutoStep>();
        root.AddComponent<AmbientMusic>();
        root.AddComponent<SkyController>();

        var hum = new GameObject("PortalHum");
        hum.transform.SetParent(root.transform, false);
        hum.transform.position = World.Points["portal_look"];
        var src = hum.AddComponent<AudioSource>();
        src.clip = Music.PortalHum;
        src.loop = true;
        src.spatialBlend = 1f;
        src.Play();

        Built = true;
        builtScene = scene.name;
        Plugin.Log.LogInfo($"Monde construit en {sw.ElapsedMilliseconds} ms : {meshes} maillages, {boxes} boîtes de collision, "
                           + $"{World.Treasures.Count} coffres, {World.LavaZones.Count} zones de lave, {World.WaterZones.Count} zones d'eau.");
    }

    internal static void OnSceneUnloaded(Scene scene)
    {
        // Le monde part avec la scène.
        if (!Built || scene.name != builtScene) return;
        Built = false;
        World = null;
        Plugin.Log.LogInfo("Monde Minecraft déchargé.");
    }

    /// <summary>
    /// One treasure per chest, picked by rarity from a random seeded by the world seed, spawned over
    /// the network with its value synced.
    /// </summary>
    internal static void SpawnTreasures(RoundManager rm)
    {
        if (!rm.IsServer || World == null) return;
        var rnd = new System.Random(Plugin.WorldSeed.Value);
        int total = 0;
        foreach (var d in McItems.All) total += d.Rarity;
        var refs = new List<NetworkObjectReference>();
        var values = new List<int>();
        foreach (var pos in World.Treasures)
        {
            int r = rnd.Next(total);
            var def = McItems.All.Find(d => (r -= d.Rarity) < 0);
            var go = Object.Instantiate(def.Item.spawnPrefab, pos + Vector3.up * def.Item.verticalOffset, Quaternion.Euler(def.Item.restingRotation));
            var item = go.GetComponent<GrabbableObject>();
            item.fallTime = 0f;
            go.GetComponent<NetworkObject>().Spawn();
            int value = rnd.Next(def.Item.minValue, def.Item.maxValue + 1);
            item.SetScrapValue(value);
            refs.Add(go.GetComponent<NetworkObject>());
            values.Add(value);
        }
        rm.SyncScrapValuesClientRpc(refs.ToArray(), values.ToArray());
        Plugin.Log.LogInfo($"Trésors : {refs.Count} objets posés sur les coffres.");
    }

    /// <summary>
    /// World height of the top face of the column's highest solid block, leaves skipped; 0 outside
    /// the world, on an empty column or with no world.
    /// </summary>
    internal static float GroundY(float x, float z)
    {
        int y = World == null ? -1 : World.TopSolid(VoxelWorld.BX(x), VoxelWorld.BZ(z));
        return y < 0 ? 0f : y + 1 + VoxelWorld.OY;
    }

    /// <summary>A trigger box over a zone's bounds, under root.</summary>
    static GameObject Zone(Transform root, string name, Bounds b)
    {
        var go = new GameObject(name);
        go.transform.SetParent(root, false);
        go.transform.position = b.center;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = b.size;
        return go;
    }

    /// <summary>
    /// The chunk's blocks as one mesh per material. A cube face is drawn unless its neighbour
    /// occludes it or is the same block (water by water, leaves by leaves, glass by glass).
    /// </summary>
    static int ChunkMeshes(Transform chunk, int cx, int cz)
    {
        // Un tampon par matériau : opaque, découpé (croix et plats compris), eau, lumineux.
        var bufs = new MeshBuffer[4];
        byte[] raw = World.Raw;
        for (int x = cx; x < cx + Chunk; x++)
            for (int z = cz; z < cz + Chunk; z++)
            {
                int col = VoxelWorld.Index(x, 0, z);
                for (int y = 0; y < VoxelWorld.SY; y++)
                {
                    B b = (B)raw[col + y];
                    if (b == B.Air) continue;
                    BlockInfo info = Blocks.Info[(int)b];
                    int k = info.Kind switch
                    {
                        RenderKind.Opaque => 0,
                        RenderKind.Water => 2,
                        RenderKind.Emissive => 3,
                        RenderKind.None => -1,
                        _ => 1,
                    };
                    if (k < 0) continue;
                    var m = bufs[k] ??= new MeshBuffer();
                    Vector3 o = VoxelWorld.ToWorld(x, y, z);
                    if (info.Kind == RenderKind.Cross)
                    {
                        Rect uv = Textures.Uv(info.Side);
                        m.Quad(o, o + new Vector3(0, 1, 0), o + new Vector3(1, 1, 1), o + new Vector3(1, 0, 1), new Vector3(1, 0, -1).normalized, uv, true);
                        m.Quad(o + new Vector3(1, 0, 0), o + new Vector3(1, 1, 0), o + new Vector3(0, 1, 1), o + new Vector3(0, 0, 1), new Vector3(-1, 0, -1).normalized, uv, true);
                        continue;
                    }
                    if (info.Kind == RenderKind.Flat)
                    {
                        m.Quad(o + new Vector3(0, .02f, 0), o + new Vector3(0, .02f, 1), o + new Vector3(1, .02f, 1), o + new Vector3(1, .02f, 0), Vector3.up, Textures.Uv(info.Top), true);
                        continue;
                    }
                    // Les six faces dans l'ordre des coins de Decorations.Box.
                    if (Shows(b, x + 1, y, z))
                        m.Quad(o + new Vector3(1, 0, 0), o + new Vector3(1, 1, 0), o + new Vector3(1, 1, 1), o + new Vector3(1, 0, 1), Vector3.right, Textures.Uv(info.Side));
                    if (Shows(b, x - 1, y, z))
                        m.Quad(o + new Vector3(0, 0, 1), o + new Vector3(0, 1, 1), o + new Vector3(0, 1, 0), o, Vector3.left, Textures.Uv(info.Side));
                    if (Shows(b, x, y + 1, z))
                        m.Quad(o + new Vector3(0, 1, 0), o + new Vector3(0, 1, 1), o + new Vector3(1, 1, 1), o + new Vector3(1, 1, 0), Vector3.up, Textures.Uv(info.Top));
                    if (Shows(b, x, y - 1, z))
                        m.Quad(o + new Vector3(0, 0, 1), o, o + new Vector3(1, 0, 0), o + new Vector3(1, 0, 1), Vector3.down, Textures.Uv(info.Bottom));
                    if (Shows(b, x, y, z + 1))
                        m.Quad(o + new Vector3(1, 0, 1), o + new Vector3(1, 1, 1), o + new Vector3(0, 1, 1), o + new Vector3(0, 0, 1), Vector3.forward, Textures.Uv(info.Side));
                    if (Shows(b, x, y, z - 1))
                        m.Quad(o, o + new Vector3(0, 1, 0), o + new Vector3(1, 1, 0), o + new Vector3(1, 0, 0), Vector3.back, Textures.Uv(info.Side));
                }
            }

        string[] names = { "Opaque", "Cutout", "Water", "Emissive" };
        Material[] mats = { MatLib.Opaque, MatLib.Cutout, MatLib.Water, MatLib.Emissive };
        int n = 0;
        for (int k = 0; k < 4; k++)
        {
            if (bufs[k] == null) continue;
            var go = new GameObject(names[k]);
            go.transform.SetParent(chunk, false);
            var mesh = bufs[k].ToMesh(chunk.name + "_" + names[k]);
            MatLib.Keep(mesh);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = mats[k];
            n++;
        }
        return n;
    }

    static bool Shows(B b, int x, int y, int z)
    {
        B n = World.Get(x, y, z);
        return n != b && !Blocks.Occludes(n);
    }

    /// <summary>
    /// Colliders of the chunk's solid blocks: each vertical run of solid blocks in a column is one
    /// box, merged with the same run of the next column along x, grouped per Surface of the run's
    /// top block (tag = the Surface's name, layer Room). Surfaces with a Natural top block are
    /// added to StartOfRound.naturalSurfaceTags.
    /// </summary>
    static int ChunkColliders(Transform chunk, int cx, int cz)
    {
        var groups = new Dictionary<Surface, GameObject>();
        byte[] raw = World.Raw;
        int n = 0;
        var open = new List<(int y0, int y1, Surface s, int x0)>();
        var next = new List<(int y0, int y1, Surface s, int x0)>();
        for (int z = cz; z < cz + Chunk; z++)
        {
            for (int x = cx; x <= cx + Chunk; x++)
            {
                next.Clear();
                if (x < cx + Chunk)
                {
                    int col = VoxelWorld.Index(x, 0, z);
                    for (int y = 0; y < VoxelWorld.SY; y++)
                    {
                        if (!Blocks.IsSolid((B)raw[col + y])) continue;
                        int y0 = y;
                        while (y + 1 < VoxelWorld.SY && Blocks.IsSolid((B)raw[col + y + 1])) y++;
                        BlockInfo top = Blocks.Info[raw[col + y]];
                        if (top.Natural) Natural(top.Surface);
                        int i = open.FindIndex(r => r.y0 == y0 && r.y1 == y && r.s == top.Surface);
                        next.Add((y0, y, top.Surface, i < 0 ? x : open[i].x0));
                        if (i >= 0) open.RemoveAt(i);
                    }
                }
                // Les boîtes qui ne continuent pas sur cette colonne sont fermées.
                foreach (var (y0, y1, s, x0) in open)
                {
                    if (!groups.TryGetValue(s, out var g))
                    {
                        g = groups[s] = new GameObject("Colliders_" + s) { tag = s.ToString(), layer = LayerMask.NameToLayer("Room") };
                        g.transform.SetParent(chunk, false);
                    }
                    var box = g.AddComponent<BoxCollider>();
                    box.center = VoxelWorld.ToWorld((x0 + x) / 2f, (y0 + y1 + 1) / 2f, z + .5f);
                    box.size = new Vector3(x - x0, y1 - y0 + 1, 1);
                    n++;
                }
                (open, next) = (next, open);
            }
        }
        return n;
    }

    /// <summary>Adds a surface's tag to the host's natural ground tags once.</summary>
    static void Natural(Surface s)
    {
        var sor = StartOfRound.Instance;
        string tag = s.ToString();
        if (System.Array.IndexOf(sor.naturalSurfaceTags, tag) < 0)
            sor.naturalSurfaceTags = new List<string>(sor.naturalSurfaceTags) { tag }.ToArray();
    }
}
