using UnityEngine;

namespace MinecraftMoon.World
{
    /// <summary>
    /// The items' 16x16 pictures (a blank placeholder for the sprite items) and what is made of
    /// them: inventory icons, point-filtered textures and extruded meshes.
    /// Pixels run bottom-left first, row by row, as Texture2D.SetPixels32 takes them.
    /// </summary>
    internal static class Sprites
    {
        const int N = 16;

        // The sprite items' pictures: all nine are the blank placeholder for now.
        public static Color32[] Diamond() => Blank();
        public static Color32[] Emerald() => Blank();
        public static Color32[] GoldIngot() => Blank();
        public static Color32[] GoldenApple() => Blank();
        public static Color32[] EnderPearl() => Blank();
        public static Color32[] EnchantedBook() => Blank();
        public static Color32[] Totem() => Blank();
        public static Color32[] DiamondPickaxe() => Blank();
        public static Color32[] MusicDisc() => Blank();

        /// <summary>The pixels of one atlas tile (block items' icons).</summary>
        public static Color32[] FromTile(T t) => Textures.TileTexture(t, 1).GetPixels32();

        /// <summary>The inventory icon: a sprite over the whole picture, pivot in the centre.</summary>
        public static Sprite Icon(Color32[] pixels, string id)
        {
            Sprite s = Sprite.Create(ToTexture(pixels, id), new Rect(0, 0, N, N), new Vector2(0.5f, 0.5f), N);
            s.name = "MC_" + id + "_Icon";
            s.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return s;
        }

        /// <summary>A 16x16 texture of the pixels, point-filtered and clamped.</summary>
        public static Texture2D ToTexture(Color32[] pixels, string id)
        {
            Texture2D t = new Texture2D(N, N, TextureFormat.RGBA32, false)
            {
                name = "MC_" + id,
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.DontUnloadUnusedAsset,
            };
            t.SetPixels32(pixels);
            t.Apply();
            return t;
        }

        /// <summary>
        /// A mesh size units wide, centred on the origin, facing -Z: every pixel with alpha of 128
        /// or more becomes a cube size/16 deep, with its front and back faces and a side face
        /// wherever the next pixel is clear or off the picture. Each face's uv is its pixel's
        /// centre in ToTexture's texture. The mesh is kept (MatLib.Keep).
        /// </summary>
        public static Mesh Extrude(Color32[] pixels, float size, string id)
        {
            MeshBuffer m = new MeshBuffer();
            float p = size / N;
            bool Solid(int x, int y) => x >= 0 && y >= 0 && x < N && y < N && pixels[y * N + x].a >= 128;
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    if (!Solid(x, y)) continue;
                    Rect uv = new Rect((x + 0.5f) / N, (y + 0.5f) / N, 0, 0);
                    // Unit-cube corners of this pixel's voxel, as in Decorations.Box.
                    Vector3 P(float i, float j, float k) => new Vector3((x + i) * p - size / 2, (y + j) * p - size / 2, (k - 0.5f) * p);
                    m.Quad(P(0, 0, 0), P(0, 1, 0), P(1, 1, 0), P(1, 0, 0), Vector3.back, uv);
                    m.Quad(P(1, 0, 1), P(1, 1, 1), P(0, 1, 1), P(0, 0, 1), Vector3.forward, uv);
                    if (!Solid(x + 1, y)) m.Quad(P(1, 0, 0), P(1, 1, 0), P(1, 1, 1), P(1, 0, 1), Vector3.right, uv);
                    if (!Solid(x - 1, y)) m.Quad(P(0, 0, 1), P(0, 1, 1), P(0, 1, 0), P(0, 0, 0), Vector3.left, uv);
                    if (!Solid(x, y + 1)) m.Quad(P(0, 1, 0), P(0, 1, 1), P(1, 1, 1), P(1, 1, 0), Vector3.up, uv);
                    if (!Solid(x, y - 1)) m.Quad(P(0, 0, 1), P(0, 0, 0), P(1, 0, 0), P(1, 0, 1), Vector3.down, uv);
                }
            Mesh mesh = m.ToMesh("MC_" + id);
            MatLib.Keep(mesh);
            return mesh;
        }

        /// <summary>The placeholder picture: 16x16, fully opaque, of one light grey.</summary>
        static Color32[] Blank()
        {
            Color32[] px = new Color32[N * N];
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(224, 224, 224, 255);
            return px;
        }
    }
}
