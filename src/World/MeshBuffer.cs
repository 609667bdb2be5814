using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace MinecraftMoon.World
{
    /// <summary>
    /// Gathers textured quads and turns them into one Mesh (boxes, the creeper's face, item
    /// sprites, the world's chunks).
    /// </summary>
    internal class MeshBuffer
    {
        readonly List<Vector3> verts = new List<Vector3>();
        readonly List<Vector3> normals = new List<Vector3>();
        readonly List<Vector2> uvs = new List<Vector2>();
        readonly List<int> tris = new List<int>();

        /// <summary>
        /// Corners run bottom-left, top-left, top-right, bottom-right as seen from the side the
        /// normal points to (the order Decorations.Box uses), and get the rect's corners in that
        /// order. twoSided adds the same quad facing the other way, so it shows from both sides.
        /// </summary>
        public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal, Rect uv, bool twoSided = false)
        {
            Vector2 u0 = new Vector2(uv.xMin, uv.yMin), u1 = new Vector2(uv.xMin, uv.yMax);
            Vector2 u2 = new Vector2(uv.xMax, uv.yMax), u3 = new Vector2(uv.xMax, uv.yMin);
            Add(a, b, c, d, normal, u0, u1, u2, u3);
            // Reversed corners turn the winding round; each corner keeps its uv.
            if (twoSided) Add(d, c, b, a, -normal, u3, u2, u1, u0);
        }

        void Add(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 n, Vector2 ua, Vector2 ub, Vector2 uc, Vector2 ud)
        {
            int i = verts.Count;
            verts.Add(a); verts.Add(b); verts.Add(c); verts.Add(d);
            normals.Add(n); normals.Add(n); normals.Add(n); normals.Add(n);
            uvs.Add(ua); uvs.Add(ub); uvs.Add(uc); uvs.Add(ud);
            // Clockwise seen from the front, as Unity draws front faces.
            tris.Add(i); tris.Add(i + 1); tris.Add(i + 2);
            tris.Add(i); tris.Add(i + 2); tris.Add(i + 3);
        }

        /// <summary>
        /// A new Mesh holding the quads, with bounds. Past 65,535 vertices it uses 32-bit
        /// indices.
        /// </summary>
        public Mesh ToMesh(string name)
        {
            Mesh m = new Mesh { name = name };
            if (verts.Count > 65535) m.indexFormat = IndexFormat.UInt32;
            m.SetVertices(verts);
            m.SetNormals(normals);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }
    }
}
