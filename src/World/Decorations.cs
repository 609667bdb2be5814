/*
 * Builds torch models and point lights under a single "Decorations" object from the torch and
 * light lists of a VoxelWorld. The two torch meshes are created on the first Build and cached in
 * static fields, so later Build calls reuse them while still creating new GameObjects each time.
 * Box produces the textured cuboid mesh that the torch parts use.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace MinecraftMoon.World
{
    /// <summary>
    /// Torch meshes and point lights for the world.
    /// </summary>
    internal static class Decorations
    {
        static Mesh torchStick, torchFlame;

        public static void Build(Transform root, VoxelWorld w)
        {
            GameObject go = new GameObject("Decorations");
            go.transform.SetParent(root, false);

            // The stick spans y 0 to 0.625 (centre 0.3125 plus or minus half of 0.625); the flame
            // cube centred at 0.66 spans about 0.58 to 0.74, overlapping the stick's top.
            if (torchStick == null) torchStick = Keep(Box(new Vector3(0.125f, 0.625f, 0.125f), T.Cobble, new Vector3(0, .3125f, 0)));
            if (torchFlame == null) torchFlame = Keep(Box(new Vector3(0.16f, 0.16f, 0.16f), T.TorchFlame, new Vector3(0, .66f, 0)));

            foreach (var (pos, wall) in w.Torches)
            {
                GameObject t = new GameObject("Torch");
                t.transform.SetParent(go.transform, false);
                Vector3 p = VoxelWorld.ToWorld(pos.x + .5f, pos.y, pos.z + .5f);
                // Wall torches move 0.38 horizontally along the wall vector and up 0.2, then tilt
                // 22 degrees about a horizontal axis perpendicular to it; the wall's y component
                // is ignored.
                if (wall != Vector3Int.zero)
                {
                    Vector3 dir = new Vector3(wall.x, 0, wall.z);
                    t.transform.position = p + dir * .38f + Vector3.up * .2f;
                    t.transform.rotation = Quaternion.AngleAxis(-22f, Vector3.Cross(Vector3.up, dir));
                }
                else t.transform.position = p;
                Part(t, torchStick, MatLib.Opaque);
                Part(t, torchFlame, MatLib.TorchFlame);
            }

            int n = 0;
            foreach (var (pos, color, radius, lumens) in w.Lights)
            {
                GameObject l = new GameObject("Light" + (n++));
                l.transform.SetParent(go.transform, false);
                l.transform.position = pos;
                // Lumens from the world are scaled by 110 and by the configured intensity before
                // reaching AddLight.
                AddLight(l, color, lumens * 110f * Plugin.LightIntensity.Value, radius);
            }
        }

        /// <summary>
        /// Configures both the built-in Light and its HDRP data. Range is written on each,
        /// intensity is given in lumens on the HDRP component, and shadows and volumetrics are
        /// turned off.
        /// </summary>
        public static Light AddLight(GameObject go, Color color, float lumens, float range)
        {
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = color;
            l.range = range;
            l.shadows = LightShadows.None;
            HDAdditionalLightData h = go.AddComponent<HDAdditionalLightData>();
            h.lightUnit = LightUnit.Lumen;
            h.intensity = lumens;
            h.range = range;
            h.affectsVolumetric = false;
            h.fadeDistance = 120f;
            return l;
        }

        static Mesh Keep(Mesh m) { MatLib.Keep(m); return m; }

        static void Part(GameObject parent, Mesh mesh, Material mat)
        {
            GameObject go = new GameObject(mesh.name);
            go.transform.SetParent(parent.transform, false);
            MeshFilter mf = go.AddComponent<MeshFilter>(); mf.sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        public static Mesh Box(Vector3 size, T tile, Vector3 center)
        {
            return Box(size, tile, tile, tile, center);
        }
        public static Mesh Box(Vector3 size, T top, T side, T bottom, Vector3 center, T? front = null)
        {
            MeshBuffer m = new MeshBuffer();
            Vector3 h = size / 2;
            // c is the box's minimum corner, and P maps unit-cube coordinates into the box, so
            // P(1,1,1) is center plus half the size.
            Vector3 c = center - h;
            System.Func<float, float, float, Vector3> P = (x, y, z) => c + Vector3.Scale(new Vector3(x, y, z), size);
            m.Quad(P(1, 0, 0), P(1, 1, 0), P(1, 1, 1), P(1, 0, 1), Vector3.right, Textures.Uv(side));
            m.Quad(P(0, 0, 1), P(0, 1, 1), P(0, 1, 0), P(0, 0, 0), Vector3.left, Textures.Uv(side));
            m.Quad(P(0, 1, 0), P(0, 1, 1), P(1, 1, 1), P(1, 1, 0), Vector3.up, Textures.Uv(top));
            m.Quad(P(0, 0, 1), P(0, 0, 0), P(1, 0, 0), P(1, 0, 1), Vector3.down, Textures.Uv(bottom));
            m.Quad(P(1, 0, 1), P(1, 1, 1), P(0, 1, 1), P(0, 0, 1), Vector3.forward, Textures.Uv(side));
            // Only the -Z face takes the optional front tile; the mesh name uses the side tile
            // either way.
            m.Quad(P(0, 0, 0), P(0, 1, 0), P(1, 1, 0), P(1, 0, 0), Vector3.back, Textures.Uv(front ?? side));
            return m.ToMesh("Box_" + side);
        }
    }
}
