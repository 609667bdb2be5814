using System.Collections.Generic;
using UnityEngine;

namespace MinecraftMoon.World
{
    /// <summary>
    /// The items' 16x16 pictures, drawn in code with small palettes as Textures draws its tiles,
    /// and what is made of them: inventory icons, point-filtered textures and extruded meshes.
    /// Pixels run bottom-left first, row by row, as Texture2D.SetPixels32 takes them.
    /// </summary>
    internal static class Sprites
    {
        const int N = 16;

        /// <summary>A cut cyan gem, seen from the side.</summary>
        public static Color32[] Diamond() => Draw("o:0E3B39 d:1AA8A0 c:4AEDD9 l:A1FBE8 w:FFFFFF",
            "................",
            "................",
            "...oooooooooo...",
            "..olwwlccccddo..",
            ".olwlccccccccdo.",
            "olccccccccccccdo",
            ".occccccccccddo.",
            "..occccccccddo..",
            "...occccccddo...",
            "....occccddo....",
            ".....occddo.....",
            "......oddo......",
            ".......oo.......",
            "................",
            "................",
            "................");

        /// <summary>A tall green gem.</summary>
        public static Color32[] Emerald() => Draw("o:0A3A16 d:138A36 g:17DD62 l:82F3A8 w:E6FFEE",
            "................",
            "......oooo......",
            ".....owlggo.....",
            "....olwggggo....",
            "...olggggggdo...",
            "...olggggggdo...",
            "..olggggggggdo..",
            "..olggggggggdo..",
            "..olggggggggdo..",
            "..olgggggggddo..",
            "...olggggggdo...",
            "...oggggggddo...",
            "....oggggddo....",
            ".....oddddo.....",
            "......oooo......",
            "................");

        /// <summary>A gold bar, top face lit.</summary>
        public static Color32[] GoldIngot() => Draw("o:5A3C06 d:C8901E y:F5CC27 l:FCEE4B w:FFFFB5",
            "................",
            "................",
            "................",
            "................",
            "................",
            "....oooooooo....",
            "...owwllllllo...",
            "..owllllllllyo..",
            ".oyyyyyyyyyyyyo.",
            ".oddddddddddddo.",
            ".oddddddddddddo.",
            ".oddddddddddddo.",
            "..oooooooooooo..",
            "................",
            "................",
            "................");

        /// <summary>A golden apple with its stem and leaf.</summary>
        public static Color32[] GoldenApple() => Draw("o:6B4A07 s:5C3A1A g:3C8A2C d:D9A21C y:F5D33A l:FFF48A w:FFFFFF",
            "................",
            "........s.......",
            ".......s.gg.....",
            "....ooosggo.....",
            "...ollsyyyyo....",
            "..olwlyyyyyyo...",
            "..owlyyyyyyyo...",
            ".olyyyyyyyyyyo..",
            ".olyyyyyyyyydo..",
            ".oyyyyyyyyyydo..",
            ".oyyyyyyyyyddo..",
            "..oyyyyyyyddo...",
            "..oyyyyyydddo...",
            "...oyyyddddo....",
            "....oooooooo....",
            "................");

        /// <summary>A dark teal pearl.</summary>
        public static Color32[] EnderPearl() => Draw("o:072420 d:0E4F45 m:1A7A66 c:35B898 w:BDF7E6",
            "................",
            "................",
            ".....oooooo.....",
            "....oddddddo....",
            "...oddmmmmddo...",
            "..odmmccmmmddo..",
            "..odmcwwcmmmdo..",
            "..odmcwccmmmdo..",
            "..odmmccmmmmdo..",
            "..odmmmmmmmmdo..",
            "..oddmmmmmmddo..",
            "...oddmmmmddo...",
            "....oddddddo....",
            ".....oooooo.....",
            "................",
            "................");

        /// <summary>A purple book with a gold label and pink glints.</summary>
        public static Color32[] EnchantedBook() => Draw("o:2A0F2E s:4E1A55 p:7B2C8A g:E6A8FF y:E8C547 w:EDE3C8",
            "................",
            "..oooooooooooo..",
            "..ospppppppwwo..",
            "..ospgppppppwo..",
            "..osppppppgpwo..",
            "..ospyyyyyppwo..",
            "..ospyyyyyppwo..",
            "..osppppppppwo..",
            "..osppgpppppwo..",
            "..osppppppgpwo..",
            "..ospppppppppo..",
            "..osgppppppgpo..",
            "..osppppppppwo..",
            "..oswwwwwwwwwo..",
            "..oooooooooooo..",
            "................");

        /// <summary>The gold totem: a little figure with green eyes, arms spread.</summary>
        public static Color32[] Totem() => Draw("o:5C3D05 d:C08A10 y:F2CF3A l:FFF08A e:2EC24A",
            "................",
            ".....oooooo.....",
            "....olllyyyo....",
            "....oleyyeyo....",
            "....oyyyyyyo....",
            "....oyyddyyo....",
            ".....oyyyyo.....",
            ".ooooolyyyooooo.",
            ".olllllyyyyyyyo.",
            ".oooooyyydooooo.",
            ".....oyyydo.....",
            ".....oyeedo.....",
            ".....oyyydo.....",
            "....oyyoodyo....",
            "....oooo.ooo....",
            "................");

        /// <summary>A pickaxe: cyan head, brown handle.</summary>
        public static Color32[] DiamondPickaxe() => Draw("o:0E3B39 c:4AEDD9 l:A1FBE8 d:1AA8A0 s:6B4A2A t:3E2A14",
            "................",
            "...ooooooo......",
            "..ollllccco.....",
            "...oooocccco....",
            ".......tsccdo...",
            "......tstocdo...",
            ".....tst..oddo..",
            "....tst....odo..",
            "...tst.....odo..",
            "..tst.......o...",
            ".tst............",
            "tst.............",
            "tt..............",
            "................",
            "................",
            "................");

        /// <summary>A black record with a red label.</summary>
        public static Color32[] MusicDisc() => Draw("o:101010 d:262626 m:3A3A3A l:5A5A5A r:D93A2A w:F0F0F0",
            "................",
            ".....oooooo.....",
            "...oodddddmoo...",
            "..odddmmmmddmo..",
            "..oddmllddddmo..",
            ".oddmldddddddmo.",
            ".oddldrrrrdddmo.",
            ".odddrrwwrrddmo.",
            ".odddrrwwrrddmo.",
            ".odddrrrrrdddmo.",
            ".oddddddddddddo.",
            "..oddddddddddo..",
            "..oodddddddmoo..",
            "....oooooooo....",
            "................",
            "................");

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

        /// <summary>
        /// Pixels from rows drawn top first, one character a pixel: '.' is clear, any other
        /// character takes its colour from pal ("o:0E3B39 c:4AEDD9", hex RGB).
        /// </summary>
        static Color32[] Draw(string pal, params string[] rows)
        {
            var colors = new Dictionary<char, Color32>();
            foreach (string e in pal.Split(' '))
            {
                int v = System.Convert.ToInt32(e.Substring(2), 16);
                colors[e[0]] = new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255);
            }
            Color32[] px = new Color32[N * N];
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                    if (rows[y][x] != '.') px[(N - 1 - y) * N + x] = colors[rows[y][x]];
            return px;
        }
    }
}
