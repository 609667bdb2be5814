/*
 * Procedurally paints a 256x256 atlas of 16x16 block tiles from palettes, seeded noise and small
 * pattern routines, and hands it out along with UV rects and upscaled single-tile copies. Reading
 * Atlas runs Build once. Build fills a shared pixel buffer, then for each tile calls Begin, which
 * sets the shared tile index cur and a freshly seeded rng that Set, Get, R, Pick and the pattern
 * helpers all use, so a tile's drawing calls must follow its Begin and come before the next one.
 * Later calls overwrite earlier pixels, so the order of calls within a tile decides its look.
 * After the last tile the buffer is uploaded into a readable, mipmapped Texture2D and released,
 * while Sun builds its own small texture apart from the atlas.
 */
using System;
using UnityEngine;

namespace MinecraftMoon.World
{
    /// <summary>
    /// Programmatically draws the whole block texture atlas — every block texture
    /// built procedurally with palettes and noise so the world is cozy, hand-pixeled
    /// Minecraft-tech. 16 tiles per row, each 16x16 pixels.
    /// </summary>
    internal static class Textures
    {
        public const int Tile = 16;           // pixels per tile
        public const int Tiles = 16;          // tiles per row in the atlas
        /// <summary>
        /// All indexing assumes a square Size x Size pixel array, so changing Tile or Tiles moves
        /// every pixel address and the UV step together.
        /// </summary>
        public const int Size = Tile * Tiles; // 256x256 atlas

        /// <summary>
        /// Created by Build and kept afterwards; Atlas builds again only while this is null.
        /// </summary>
        private static Texture2D atlas;
        /// <summary>
        /// Staging buffer in Texture2D row order (row 0 at the bottom); it exists only during Build
        /// and is set to null afterwards, so Set and Get work only inside Build.
        /// </summary>
        private static Color32[] px;
        /// <summary>
        /// Reseeded by Begin for every tile; every random helper and every Build step after that
        /// Begin draws from it, so adding or removing a draw changes the rest of that tile.
        /// </summary>
        private static System.Random rng;
        /// <summary>
        /// Set and Get locate the tile's 16x16 block from this: column cur % Tiles, row cur / Tiles
        /// counted from the top.
        /// </summary>
        private static int cur; // current tile being drawn

        public static Texture2D Atlas
        {
            get
            {
                // Lazy build on first read with no lock; Texture2D creation is a main-thread Unity
                // call, so the first access belongs on the main thread.
                if (atlas == null) Build();
                return atlas;
            }
        }

        /// <summary>UV rect (bottom-left origin) of a tile in the atlas.</summary>
        public static Rect Uv(T t)
        {
            // Tile indices count left to right, then top to bottom, while Texture2D UVs start at
            // the bottom, so row r spans v from 1-(r+1)/16 up to 1-r/16.
            int idx = (int)t;
            float step = 1f / Tiles;
            float pad = 0.00125f; // small inset — avoids bleed
            float x = (idx % Tiles) * step;
            int row = idx / Tiles;
            // Example: index 17 gives column 1, row 1, x = 0.0625, y = 1 - 2 * 0.0625 = 0.875, and
            // after the inset the rect (0.06375, 0.87625, 0.06, 0.06).
            float y = 1f - (row + 1) * step;
            // The inset is taken from both sides, so width and height shrink by 2 * pad and the
            // sampled area stays centred in the tile.
            return new Rect(x + pad, y + pad, step - 2 * pad, step - 2 * pad);
        }

        // ---------------- drawing helpers ----------------

        private static Color32 C(string hex, byte a = 255)
        {
            // Parses a six-digit hex string as one integer and splits it into its top, middle and
            // low bytes for red, green and blue; alpha is passed separately. Text that is not hex
            // makes Convert.ToInt32 throw.
            int v = System.Convert.ToInt32(hex, 16);
            return new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, a);
        }

        /// <summary>Tile-local set pixel (y runs down, row 0 is the top of the tile).</summary>
        private static void Set(int x, int y, Color32 c)
        {
            // Wraps coordinates into 0..15, negatives included (-1 becomes 15, 17 becomes 1), so
            // strokes that run off one edge continue on the opposite edge of the same tile and
            // never touch a neighbouring tile.
            x = ((x % Tile) + Tile) % Tile;
            y = ((y % Tile) + Tile) % Tile;
            int tx = (cur % Tiles) * Tile;
            int ty = (cur / Tiles) * Tile;
            int ax = tx + x;
            // Tile rows count from the top, but the pixel array is bottom-up, so the tile's top
            // row y = 0 lands on the highest row of its block. Example: cur 0, y 0 gives ay = 240
            // + 15 = 255, the atlas's top row; cur 17, y 0 gives ay = 224 + 15 = 239.
            int ay = (Size - (ty + Tile)) + (Tile - 1 - y); // flip to atlas (top-left)
            px[ay * Size + ax] = c;
        }

        /// <summary>
        /// Uses the same wrapping and flip as Set, so Get at coordinates just written by Set
        /// returns that colour; Clumpy relies on this to copy neighbours.
        /// </summary>
        private static Color32 Get(int x, int y)
        {
            x = ((x % Tile) + Tile) % Tile;
            y = ((y % Tile) + Tile) % Tile;
            int tx = (cur % Tiles) * Tile;
            int ty = (cur / Tiles) * Tile;
            int ax = tx + x;
            int ay = (Size - (ty + Tile)) + (Tile - 1 - y);
            return px[ay * Size + ax];
        }

        /// <summary>
        /// Uniform value in [0, 1), used for probability checks such as R() &lt; 0.3f.
        /// </summary>
        private static float R() => (float)rng.NextDouble();
        /// <summary>
        /// Uniform pick from the palette; an empty palette gives rng.Next(0) = 0 and the index then
        /// throws.
        /// </summary>
        private static Color32 Pick(Color32[] pal) => pal[rng.Next(pal.Length)];

        /// <summary>
        /// Scales red, green and blue by f and clamps them to 0..255, leaving alpha alone; f above
        /// 1 brightens, e.g. 200 * 1.2 = 240, while 230 * 1.2 clamps to 255.
        /// </summary>
        private static Color32 Shade(Color32 c, float f)
        {
            return new Color32(
                (byte)Mathf.Clamp(c.r * f, 0, 255),
                (byte)Mathf.Clamp(c.g * f, 0, 255),
                (byte)Mathf.Clamp(c.b * f, 0, 255),
                c.a);
        }

        /// <summary>
        /// Linear blend of all four channels; Mathf.Lerp clamps t to 0..1, so t = 0 gives a and t =
        /// 1 gives b. The byte cast truncates, so halfway between 10 and 11 yields 10.
        /// </summary>
        private static Color32 Mix(Color32 a, Color32 b, float t)
        {
            return new Color32(
                (byte)Mathf.Lerp(a.r, b.r, t), (byte)Mathf.Lerp(a.g, b.g, t),
                (byte)Mathf.Lerp(a.b, b.b, t), (byte)Mathf.Lerp(a.a, b.a, t));
        }

        /// <summary>
        /// Must run before each tile is drawn: it points Set and Get at the tile and reseeds rng
        /// from the tile index alone, so a tile draws the same pixels on every Build, whichever
        /// tiles were drawn before it.
        /// </summary>
        private static void Begin(T t)
        {
            cur = (int)t;
            rng = new System.Random(unchecked(1000 + (int)t * 7919));
        }

        /// <summary>Fill the tile with random palette colors.</summary>
        private static void Noise(Color32[] pal)
        {
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, Pick(pal));
        }

        /// <summary>Noise with small local clumps — a soft rocky/earthy look.</summary>
        private static void Clumpy(Color32[] pal, float clump = 0.45f)
        {
            // Starts from plain noise, then each pixel, with probability clump, takes the colour
            // of a random pixel in its 3x3 neighbourhood (offsets -1..1, possibly itself). Pixels
            // are visited top to bottom and left to right and can copy already-changed pixels, so
            // colours spread into small runs; neighbours wrap through Get, so clumps continue
            // across tile edges.
            Noise(pal);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    if (R() < clump)
                        Set(x, y, Get(x + rng.Next(-1, 2), y + rng.Next(-1, 2)));
        }

        /// <summary>Soft square blobs (used for spots, moss, lava).</summary>
        private static void Blobs(Color32[] pal, int count, int minSize, int maxSize)
        {
            // Each blob is a random walk of size steps from a random centre, painting one palette
            // pixel per step.
            for (int b = 0; b < count; b++)
            {
                int cx = rng.Next(Tile), cy = rng.Next(Tile);
                int size = rng.Next(minSize, maxSize + 1);
                int x = cx, y = cy;
                for (int i = 0; i < size; i++)
                {
                    Set(x, y, Pick(pal));
                    int d = rng.Next(4);
                    if (d == 0) x++; else if (d == 1) x--; else if (d == 2) y++; else y--;
                    // Moving more than 2 from the centre on an axis snaps that coordinate back to
                    // the centre, so every painted pixel lies in the 5x5 square around it, which
                    // Set wraps at tile edges.
                    if (Math.Abs(x - cx) > 2) x = cx;
                    if (Math.Abs(y - cy) > 2) y = cy;
                }
            }
        }

        /// <summary>Stone base with ore veins (classic Minecraft ore look).</summary>
        private static void Ore(Color32[] pal, Color32 dark, int count)
        {
            // Stone() consumes random numbers first, so where the veins fall depends on how many
            // draws the stone base makes.
            Stone();
            for (int v = 0; v < count; v++)
            {
                // Start points come from 1..13 on both axes.
                int x = rng.Next(1, Tile - 2), y = rng.Next(1, Tile - 2);
                int len = rng.Next(3, 6);
                int cx = x, cy = y;
                for (int i = 0; i < len; i++)
                {
                    // Each step paints the main colour, on even steps a second colour to the right
                    // (pal[0] again when the palette has one entry), the dark colour below, and
                    // with 40% chance the third colour to the left when there is one.
                    Set(cx, cy, pal[0]);
                    if (i % 2 == 0) Set(cx + 1, cy, pal[Math.Min(1, pal.Length - 1)]);
                    Set(cx, cy + 1, dark);
                    if (pal.Length > 2 && R() < 0.4f) Set(cx - 1, cy, pal[2]);
                    // x drifts by -1, 0 or 1 while y only stays or grows, so veins run downward;
                    // Set's wrapping keeps them inside the tile.
                    cx += rng.Next(-1, 2);
                    cy += rng.Next(0, 2);
                }
            }
        }

        private static void Stone()
        {
            // Ore and the furnace top reuse this method, so changing it changes those tiles too.
            Clumpy(new[] { C("7F7F7F"), C("7A7A7A"), C("858585"), C("747474"), C("8C8C8C"), C("6E6E6E") }, 0.55f);
            // a few darker cracks
            for (int c = 0; c < 6; c++)
            {
                // Six horizontal cracks of 2..4 pixels; one that starts near the right edge wraps
                // to the left side.
                int x = rng.Next(Tile), y = rng.Next(Tile);
                int len = rng.Next(2, 5);
                for (int i = 0; i < len; i++) Set(x + i, y, C("686868"));
            }
        }

        /// <summary>Border frame around the whole tile (for chiseled / beveled look).</summary>
        private static void Border(Color32 c)
        {
            // Each pass paints one pixel on each of the four edges, so the frame is one pixel wide
            // and the corners are painted twice.
            for (int i = 0; i < Tile; i++)
            {
                Set(i, 0, c); Set(i, Tile - 1, c);
                Set(0, i, c); Set(Tile - 1, i, c);
            }
        }

        /// <summary>Voronoi cells — cobblestone and gravel.</summary>
        private static void Cells(Color32[] fill, Color32 edge, int count, float lightTop = 1.12f)
        {
            // One random seed point per cell; every pixel below is tested against all of them, so
            // cost grows with count.
            var pts = new Vector2[count];
            for (int i = 0; i < count; i++)
                pts[i] = new Vector2(rng.Next(Tile), rng.Next(Tile));
            // per-cell shade
            var shade = new float[count];
            // Each cell gets a brightness factor in 0.85..1.15, applied to every pixel it owns.
            for (int i = 0; i < count; i++) shade[i] = 0.85f + R() * 0.30f;

            for (int y = 0; y < Tile; y++)
            {
                for (int x = 0; x < Tile; x++)
                {
                    // d1 and d2 track the squared distances to the nearest and second-nearest
                    // seed, and best is the index of the nearest.
                    int best = 0;
                    float d1 = 999, d2 = 999;
                    for (int i = 0; i < count; i++)
                    {
                        // wrap-aware distance for seamless tiling
                        for (int ox = -Tile; ox <= Tile; ox += Tile)
                        for (int oy = -Tile; oy <= Tile; oy += Tile)
                        {
                            // Each seed is tested at 9 shifted copies (offsets -16, 0 and 16 on
                            // both axes), so a pixel near one edge can belong to a cell whose seed
                            // sits near the opposite edge.
                            float d = (pts[i] - new Vector2(x + ox, y + oy)).sqrMagnitude;
                            if (d < d1) { d2 = d1; d1 = d; best = i; }
                            else if (d < d2 && i != best) d2 = d;
                        }
                    }
                    // The gap between the two nearest distances is small only near a cell
                    // boundary. Example: d1 = 4, d2 = 9 gives 3 - 2 = 1, not an edge; d1 = 4, d2 =
                    // 6.25 gives 0.5, drawn in the edge colour.
                    float edgeDist = Mathf.Sqrt(d2) - Mathf.Sqrt(d1);
                    Color32 col = Shade(Pick(fill), shade[best]);
                    // Pixels within one unit of a boundary take the edge colour; those within two
                    // units and above their seed (smaller y, since y runs down) are brightened by
                    // lightTop, which gives each cell a lit upper rim.
                    if (edgeDist < 1.0f) col = edge;
                    else if (edgeDist < 2.0f && y < pts[best].y) col = Shade(col, lightTop);
                    Set(x, y, col);
                }
            }
        }

        /// <summary>Oak plank look: horizontal planks with grain lines and end seams.</summary>
        private static void Planks(Color32[] pal, Color32 seam, Color32 dark)
        {
            // A low clump rate keeps the base fairly flat. The tile is split into four planks of
            // four rows: rows p*4..p*4+2 are wood and row p*4+3 is the seam.
            Clumpy(pal, 0.2f);
            for (int p = 0; p < 4; p++)
            {
                int seamY = p * 4 + 3; // seam line at the bottom of each plank
                if (seamY < Tile)
                    for (int x = 0; x < Tile; x++) Set(x, seamY, seam);
                // an end seam
                int ex = (p % 2 == 0) ? rng.Next(2, 7) : rng.Next(9, 14);
                // The vertical end seam sits in columns 2..6 on even planks and 9..13 on odd ones,
                // so joints alternate sides from plank to plank.
                for (int y = p * 4; y < p * 4 + 3; y++)
                    Set(ex, y, seam);
                // a couple of grain streaks
                for (int g = 0; g < 2; g++)
                {
                    // Grain streaks stay on the plank's three wood rows, may wrap past the right
                    // edge and can overwrite the end seam.
                    int y = p * 4 + rng.Next(0, 3);
                    int x0 = rng.Next(Tile);
                    int len = rng.Next(3, 7);
                    for (int i = 0; i < len; i++) Set(x0 + i, y, dark);
                }
            }
        }

        /// <summary>Log side: vertical bark strips.</summary>
        private static void Bark(Color32[] pal, Color32 dark)
        {
            for (int x = 0; x < Tile; x++)
            {
                // Each column keeps one strip colour for about 75% of its pixels and a random
                // palette colour for the rest, which gives vertical streaks.
                var strip = Pick(pal);
                for (int y = 0; y < Tile; y++)
                    Set(x, y, R() < 0.75f ? strip : Pick(pal));
            }
            // some darker knot lines
            for (int k = 0; k < 10; k++)
            {
                // Knots are vertical runs of 2..5 pixels that wrap from bottom to top.
                int x = rng.Next(Tile), y = rng.Next(Tile);
                int len = rng.Next(2, 6);
                for (int i = 0; i < len; i++) Set(x, y + i, dark);
            }
        }

        /// <summary>Log end: concentric ring pattern.</summary>
        private static void LogTop(Color32 ring1, Color32 ring2, Color32 bark)
        {
            // Distance is the larger of the x and y offsets from the centre 7.5, so rings are
            // squares; pixel centres give d = 0.5, 1.5, ... 7.5, and (int)d alternates ring1 and
            // ring2 at each step outward.
            float cx = (Tile - 1) / 2f, cy = (Tile - 1) / 2f;
            for (int y = 0; y < Tile; y++)
            {
                for (int x = 0; x < Tile; x++)
                {
                    float d = Mathf.Max(Mathf.Abs(x - cx), Mathf.Abs(y - cy));
                    Color32 c = (((int)d) % 2 == 0) ? ring1 : ring2;
                    // Tile / 2 is the integer 8, so the threshold is 6.5 and only the outermost
                    // ring (d = 7.5) turns to bark.
                    if (d > Tile / 2 - 1.5f) c = bark;
                    // About 8% of pixels are darkened to 90% for grain.
                    if (R() < 0.08f) c = Shade(c, 0.9f);
                    Set(x, y, c);
                }
            }
        }

        /// <summary>Leaves: clumpy green with random transparency holes (drawn with alpha).</summary>
        private static void Leaves(Color32[] pal, float holes)
        {
            // Each pixel is fully transparent with probability holes and otherwise an opaque
            // palette colour.
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, R() < holes ? Clear : Pick(pal));
        }

        /// <summary>
        /// Fully transparent black, used for leaf holes and for every pixel a Plant callback leaves
        /// empty. As a static readonly field it is set by the type initializer before any method of
        /// the class runs, even though it is declared after its first use.
        /// </summary>
        private static readonly Color32 Clear = new Color32(0, 0, 0, 0);

        /// <summary>Plant sprite on a transparent tile from a pixel callback.</summary>
        private static void Plant(Func<int, int, Color32?> f)
        {
            // The callback is called once per pixel in tile coordinates (y down); null leaves the
            // pixel transparent, so the whole tile is overwritten, including any earlier drawing.
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, f(x, y) is { } c ? c : Clear);
        }

        // ---------------- the atlas ----------------

        private static void Build()
        {
            // Every pixel starts opaque (255, 0, 255), and atlas slots that no Begin block draws
            // keep this colour.
            px = new Color32[Size * Size];
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 0, 255, 255);

            // These two palettes are shared by several tiles below, and the tall grass callback
            // captures grassPal.
            Color32[] grassPal = { C("5D9B33"), C("67A63A"), C("528C2C"), C("72B144"), C("4E8628"), C("60A036") };
            Color32[] dirtPal = { C("8A6245"), C("7A563B"), C("966F51"), C("6C4B33"), C("84603F"), C("5F412C") };

            // 0 dirt
            Begin(T.Dirt); Clumpy(dirtPal, 0.30f);
            // 1 grass top
            Begin(T.GrassTop); Clumpy(grassPal, 0.50f);
            // 2 grass side: dirt body with a jagged grass fringe on top
            Begin(T.GrassSide); Clumpy(dirtPal, 0.30f);
            for (int x = 0; x < Tile; x++)
            {
                // Fringe depth per column is 3, plus 1 with 50% chance, plus 1 more with 20%, so
                // 3..5 rows; a 30% chance then adds one stray pixel just below, which makes the
                // edge ragged.
                int depth = 3 + (R() < 0.5f ? 1 : 0) + (R() < 0.2f ? 1 : 0);
                for (int y = 0; y < depth; y++) Set(x, y, Pick(grassPal));
                if (R() < 0.3f) Set(x, depth, Pick(grassPal));
            }
            // 3 snowy grass side
            Begin(T.SnowyGrassSide); Clumpy(dirtPal, 0.30f);
            for (int x = 0; x < Tile; x++)
            {
                // Snow cover is 3 or 4 rows per column, 80% of it in the first snow colour.
                int depth = 3 + (R() < 0.5f ? 1 : 0);
                for (int y = 0; y < depth; y++) Set(x, y, R() < 0.8f ? C("F4FAFA") : C("DCE8EC"));
            }
            // 4 stone
            Begin(T.Stone); Stone();
            // 5 cobblestone, 6 mossy cobblestone
            Begin(T.Cobble); Cells(new[] { C("8A8A8A"), C("7C7C7C"), C("969696"), C("6F6F6F") }, C("4A4A4A"), 9);
            Begin(T.MossyCobble); Cells(new[] { C("8A8A8A"), C("7C7C7C"), C("969696") }, C("4A4A4A"), 9);
            // Moss is painted over the finished cells: 5 blobs of 3..7 steps each.
            Blobs(new[] { C("4F7A2A"), C("5E8C33"), C("3F6620") }, 5, 3, 7);
            // 7 oak log, 8 oak log top, 9 oak planks
            Begin(T.OakLog); Bark(new[] { C("6A5130"), C("5B4428"), C("745A37"), C("4F3B22") }, C("3E2E1A"));
            Begin(T.OakLogTop); LogTop(C("B49065"), C("9C7A4E"), C("5B4428"));
            Begin(T.OakPlanks); Planks(new[] { C("A2834F"), C("B08F5A"), C("9A7B47"), C("A88955") }, C("6E5532"), C("8C6E3E"));
            // 10 birch planks
            Begin(T.BirchPlanks); Planks(new[] { C("C8B77A"), C("D3C389"), C("BFAE72") }, C("8E7D4C"), C("B09F66"));
            // 11 oak leaves, 12 birch leaves, 13 spruce leaves
            Begin(T.OakLeaves); Leaves(new[] { C("3E7A1E"), C("4A8A26"), C("356B19"), C("58992E"), C("2D5E14") }, 0.18f);
            Begin(T.BirchLeaves); Leaves(new[] { C("6B9A3F"), C("7AAA4A"), C("5E8A36"), C("86B556") }, 0.18f);
            Begin(T.SpruceLeaves); Leaves(new[] { C("2F5A2F"), C("3A6A38"), C("264C27"), C("447544") }, 0.15f);
            // 14 birch log side: pale bark with horizontal dash marks
            Begin(T.BirchLog);
            // Dashes are 2..4 pixels wide, and half of them get one darker pixel under their first
            // pixel.
            Noise(new[] { C("DCD8CB"), C("E6E2D6"), C("CFCABB") });
            for (int i = 0; i < 9; i++)
            {
                int x = rng.Next(Tile), y = rng.Next(Tile);
                int len = rng.Next(2, 5);
                for (int j = 0; j < len; j++) Set(x + j, y, C("2E2A24"));
                if (R() < 0.5f) Set(x, y + 1, C("4A443A"));
            }
            // 15 birch log top
            Begin(T.BirchLogTop); LogTop(C("D4C48C"), C("C2B07A"), C("DCD8CB"));
            // 16 spruce log side, 17 spruce log top
            Begin(T.SpruceLog); Bark(new[] { C("3B2A17"), C("4A3520"), C("33240F") }, C("241808"));
            Begin(T.SpruceLogTop); LogTop(C("8A6A3E"), C("74582F"), C("3B2A17"));
            // 18 sand
            Begin(T.Sand); Clumpy(new[] { C("DBD3A0"), C("E2DAA9"), C("D3CA92"), C("E8E0B2"), C("CFC48A") }, 0.3f);
            // 19 gravel
            Begin(T.Gravel); Cells(new[] { C("8E8582"), C("7F7774"), C("9B9391"), C("6F6866"), C("A39C98") }, C("5A5452"), 14, 1.15f);
            // 20 clay
            Begin(T.Clay); Clumpy(new[] { C("A0A6B4"), C("9AA0AE"), C("A7ADBA") }, 0.3f);
            // 21 water
            Begin(T.Water);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                {
                    // w follows a sine along x + y/2 in 0..1, giving diagonal bands, and t mixes
                    // 60% wave with 40% random. Both colours carry alpha 170, so the whole tile is
                    // partly transparent.
                    float w = Mathf.Sin((x + y * 0.5f) * 0.8f) * 0.5f + 0.5f;
                    Set(x, y, Mix(C("2C5BD0", 170), C("3F76E4", 170), w * 0.6f + R() * 0.4f));
                }

            // 22 coal ore, 23 iron ore, 24 gold ore, 25 diamond ore, 26 redstone ore, 27 lapis ore, 28 emerald ore
            Begin(T.CoalOre); Ore(new[] { C("2A2A2A"), C("3A3A3A"), C("1E1E1E") }, C("555555"), 4);
            Begin(T.IronOre); Ore(new[] { C("D8AF93"), C("C49A7E"), C("E6C2A8") }, C("8A6E5E"), 4);
            Begin(T.GoldOre); Ore(new[] { C("FCEE4B"), C("E8C832"), C("FFF7A0") }, C("A88A1E"), 4);
            Begin(T.DiamondOre); Ore(new[] { C("5DECF5"), C("3FCED8"), C("C8FFFF") }, C("1E8C96"), 4);
            Begin(T.RedstoneOre); Ore(new[] { C("FF1A1A"), C("C80000"), C("FF7070") }, C("6E0000"), 5);
            Begin(T.LapisOre); Ore(new[] { C("1D47A6"), C("2A5CC8"), C("153580") }, C("0E2050"), 4);
            Begin(T.EmeraldOre); Ore(new[] { C("17DD62"), C("0FB04A"), C("8CF5B4") }, C("085C28"), 3);

            // 29 bedrock
            Begin(T.Bedrock); Clumpy(new[] { C("575757"), C("2F2F2F"), C("8A8A8A"), C("404040"), C("6E6E6E"), C("1E1E1E") }, 0.6f);
            // 30 obsidian
            Begin(T.Obsidian); Clumpy(new[] { C("14121D"), C("1B1628"), C("0F0D16"), C("2A1F3D"), C("100E18") }, 0.5f);
            Blobs(new[] { C("3B2A57"), C("2E2146") }, 4, 2, 4);

            // 31 crying obsidian
            Begin(T.CryingObsidian); Clumpy(new[] { C("14121D"), C("1B1628"), C("2A1F3D") }, 0.5f);
            Blobs(new[] { C("8A2BE2"), C("B060FF"), C("6A10C8") }, 5, 2, 5);

            // 32 glass with a soft diagonal gleam
            Begin(T.Glass);
            // The border is opaque, pixels where x - y is 3 or 4 in the right half (x > 8) form a
            // semi-transparent streak, and everything else is transparent through the Plant null
            // rule.
            Plant((x, y) => (x == 0 || y == 0 || x == Tile - 1 || y == Tile - 1) ? C("DDEEF2")
                : ((x == y + 3 || x == y + 4) && x > Tile / 2 ? C("FFFFFF", 200) : (Color32?)null));

            // 33 ice
            Begin(T.Ice); Noise(new[] { C("9DBEF5", 200), C("8DB1EE", 200), C("A9C8FA", 200) });
            // 34 glowstone
            Begin(T.Glowstone); Cells(new[] { C("FFDB80"), C("FFE9A8"), C("E8B85C"), C("FFF2C4") }, C("8A5A28"), 10, 1.2f);
            // 35 lava
            Begin(T.Lava); Clumpy(new[] { C("D95A0F"), C("E8701A"), C("FF9A1F"), C("F5C33C"), C("C8480A") }, 0.6f);
            Blobs(new[] { C("FFD25A"), C("FFF08C") }, 4, 3, 6);
            // 36 magma
            Begin(T.Magma); Cells(new[] { C("5A2410"), C("6E2C12"), C("4A1C0C") }, C("FF8A1E"), 7, 1.1f);
            // 37 nether portal swirl
            Begin(T.Portal);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                {
                    // The inner sine of y shifts the phase of the outer sine of x, so the stripes
                    // bend from row to row; alpha 210 keeps the tile slightly see-through.
                    float s = Mathf.Sin(x * 0.9f + Mathf.Sin(y * 0.7f) * 2f) * 0.5f + 0.5f;
                    Set(x, y, Mix(C("4A0B9E", 210), C("A647FF", 210), s * 0.7f + R() * 0.3f));
                }

            // 38 bricks (red, with mortar)
            Begin(T.Bricks);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                {
                    // Courses are 4 rows tall with the last row as mortar, and vertical joints
                    // fall every 8 columns, shifted by 4 on alternate courses. Example: rows 0..3
                    // have joints at x = 7 and 15, rows 4..7 at x = 3 and 11.
                    int row = (y / 4) % 2;
                    bool mortar = (y % 4 == 3) || ((x + row * 4) % 8 == 7);
                    Set(x, y, mortar ? Pick(new[] { C("9C9C8C"), C("A6A698"), C("8E8E80") })
                                     : Pick(new[] { C("96503C"), C("A35A44"), C("8A4634"), C("B06650") }));
                }
            // 39 stone bricks
            Begin(T.StoneBricks);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                {
                    // Same layout at twice the size: 8-row courses and 16-wide blocks shifted by 8
                    // on odd courses. Mortar is tested before bevel, so the lighter first row and
                    // column of each block never cover a joint.
                    int row = (y / 8) % 2;
                    bool mortar = (y % 8 == 7) || ((x + row * 8) % 16 == 15);
                    bool bevel = (y % 8 == 0) || ((x + row * 8) % 16 == 0);
                    Set(x, y, mortar ? C("5A5A5A") : bevel ? C("9A9A9A")
                        : Pick(new[] { C("7B7B7B"), C("848484"), C("767676"), C("7F7F7F") }));
                }
            // 40 mossy stone bricks
            Begin(T.MossyStoneBricks);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                {
                    int row = (y / 8) % 2;
                    bool mortar = (y % 8 == 7) || ((x + row * 8) % 16 == 15);
                    Set(x, y, mortar ? C("5A5A5A") : Pick(new[] { C("7B7B7B"), C("848484"), C("767676") }));
                }
            // Moss goes on after the bricks, 6 blobs of 3..8 steps, and may cover mortar.
            Blobs(new[] { C("4F7A2A"), C("5E8C33"), C("3F6620") }, 6, 3, 8);

            // 41 sandstone top, 42 sandstone side, 43 chiseled sandstone
            Color32[] sandPal = { C("D8CC94"), C("E0D5A0"), C("D1C48A") };
            Begin(T.SandstoneTop); Clumpy(sandPal, 0.2f);
            Begin(T.SandstoneSide); Clumpy(sandPal, 0.2f);
            // Side bands: a light top row, darker rows 3 and 12, and the darkest bottom row.
            for (int x = 0; x < Tile; x++) { Set(x, 0, C("E8DEAE")); Set(x, 3, C("C4B67E")); Set(x, 12, C("C4B67E")); Set(x, 15, C("BBAD74")); }
            Begin(T.ChiseledSandstone); Clumpy(sandPal, 0.2f);
            Border(C("C4B67E"));
            // An inner square outline from 4 to 11, plus a 2x2 mark at its centre, inside the
            // one-pixel border.
            for (int i = 4; i < 12; i++) { Set(i, 4, C("A8995E")); Set(i, 11, C("A8995E")); Set(4, i, C("A8995E")); Set(11, i, C("A8995E")); }
            Set(7, 7, C("A8995E")); Set(8, 8, C("A8995E")); Set(7, 8, C("A8995E")); Set(8, 7, C("A8995E"));

            // 44-45 terracotta orange, blue
            Begin(T.TerracottaOrange); Clumpy(new[] { C("A15325"), C("A85A2C"), C("9A4E22") }, 0.2f);
            // Two diagonals from 2 to 13 cross in the middle, forming an X.
            for (int i = 2; i < 14; i++) { Set(i, i, C("E0B040")); Set(15 - i, i, C("E0B040")); }
            Begin(T.TerracottaBlue); Clumpy(new[] { C("4A5B87"), C("52638F"), C("43537D") }, 0.2f);
            Border(C("2E3A5C"));

            // 46 cactus side (green with thorn dots), 47 cactus top
            Begin(T.CactusSide);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                {
                    // Columns 1 and 14 are dark edges, and the inner columns change colour every
                    // fourth row (y % 4 == 2).
                    Color32 c = (x == 1 || x == 14) ? C("0F4A16") : (y % 4 == 2 ? C("2E8A30") : C("1F6E24"));
                    if ((x == 0 || x == 15) && y % 4 == 1) c = C("D8D8B0"); // thorns
                    // Outer columns 0 and 15 are transparent except for a thorn pixel every four
                    // rows, so the body looks inset.
                    Set(x, y, (x == 0 || x == 15) ? (y % 4 == 1 ? c : Clear) : c);
                }
            Begin(T.CactusTop);
            // The one-pixel frame stays transparent, and the inside gets a diagonal pattern where
            // x + y is a multiple of 5.
            Plant((x, y) => (x == 0 || y == 0 || x == Tile - 1 || y == Tile - 1) ? null
                : ((x + y) % 5 == 0 ? C("2E8A30") : C("4AA046")));

            // 48 farmland, 49 wheat (single crop sprite)
            Begin(T.Farmland);
            // Every fourth row (0, 4, 8, 12) is a dark furrow.
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, (y % 4 == 0) ? C("3C2716") : Pick(new[] { C("5A3A22"), C("52341E"), C("62422A") }));
            Begin(T.Wheat);
            Plant((x, y) =>
            {
                // Stalks stand only in columns where x % 3 == 1 or x % 5 == 3; down each stalk the
                // colour changes at rows 6, 9 and 14.
                if (x % 3 != 1 && x % 5 != 3) return null;
                if (y < 6) return ((x + y) % 2 == 0) ? C("D8B84A") : C("B8962E");
                if (y < 9) return C("A88A2E");
                return (y > 13) ? C("6E8A2A") : C("8A9A32");
            });

            // 50 tall grass, 51 poppy, 52 dandelion, 53 dead bush, 54 red mushroom, 55 brown mushroom
            Begin(T.TallGrass);
            int[] blades = new int[Tile];
            // Each column gets a blade with 55% chance, starting at a row in 2..11; 99 marks a
            // column with no blade, since y never reaches it and the callback returns null for
            // every row.
            for (int x = 0; x < Tile; x++) blades[x] = R() < 0.55f ? rng.Next(2, 12) : 99;
            // Pick inside the callback draws from the same rng, so blade colours come after the
            // blade heights in the random stream.
            Plant((x, y) => y < blades[x] ? null : (y > 12 ? C("4E8628") : Pick(grassPal)));

            Begin(T.Poppy);
            Plant((x, y) =>
            {
                // The head fills x 6..9, y 3..7, with a dark centre at (7, 5) and a lighter top
                // row and left column; a stem runs down x = 7, with a two-pixel leaf on row 11.
                if (y >= 3 && y <= 7 && x >= 6 && x <= 9)
                    return (x == 7 && y == 5) ? C("2A0A0A") : ((y == 3 || x == 6) ? C("FF3B3B") : C("D61A1A"));
                if (x == 7 && y > 7) return C("3E7A1E");
                if (y == 11 && (x == 8 || x == 9)) return C("4A8A26");
                return null;
            });
            Begin(T.Dandelion);
            Plant((x, y) =>
            {
                // A checkered 4x4 head at x 6..9, y 5..8, then a stem at x = 7 and a leaf on row
                // 12 left of it.
                if (y >= 5 && y <= 8 && x >= 6 && x <= 9) return ((x + y) % 2 == 0) ? C("FFEC3A") : C("F5C800");
                if (x == 7 && y > 8) return C("3E7A1E");
                if (y == 12 && (x == 5 || x == 6)) return C("4A8A26");
                return null;
            });
            Begin(T.DeadBush);
            Plant((x, y) =>
            {
                if (y <= 4) return null;
                // && binds tighter than ||, so this is the stem at x = 7, a branch x = y - 2 for
                // rows 5..9, or a branch x = 18 - y for rows 5..10; rows 0..4 stay empty. Example:
                // row 6 paints x = 4, 7 and 12.
                return (x == 7 || x == y - 2 && y < 10 || x == 18 - y && y < 11) ? C("7A5A2E") : null;
            });
            Begin(T.MushroomRed);
            Plant((x, y) =>
            {
                // Cap at x 5..10, y 6..9 with white spots where x + y is a multiple of 3, over a
                // two-pixel stem at x 7..8.
                if (y >= 6 && y <= 9 && x >= 5 && x <= 10) return ((x + y) % 3 == 0) ? C("FFFFFF") : C("D12020");
                if (y > 9 && x >= 7 && x <= 8) return C("E8DCC8");
                return null;
            });
            Begin(T.MushroomBrown);
            Plant((x, y) =>
            {
                if (y >= 8 && y <= 10 && x >= 5 && x <= 10) return C("9A7050");
                if (y > 10 && x >= 7 && x <= 8) return C("E8DCC8");
                return null;
            });

            // 56 sugar cane, 57 lily pad
            Begin(T.SugarCane);
            Plant((x, y) =>
            {
                // Stalks fill columns 4, 5, 10 and 11 with a darker joint every fifth row; column
                // 6 gets a leaf pixel on rows 3 and 10, and all other columns stay transparent.
                if (x != 4 && x != 5 && x != 10 && x != 11)
                    return (x == 6 && y % 7 == 3) ? C("8ABF54") : null;
                return (y % 5 == 0) ? C("6E9A44") : C("A5D46A");
            });
            Begin(T.LilyPad);
            Plant((x, y) =>
            {
                // A disc of radius 7.2 around the tile centre, with a notch cut from the centre to
                // the right edge on rows 7 and 8.
                float dist = new Vector2(x - 7.5f, y - 7.5f).magnitude;
                if (dist > 7.2f || (x > 7 && Mathf.Abs(y - 7.5f) < 1.2f)) return null;
                return ((x + y) % 4 == 0) ? C("1F6A1F") : C("2E8A2E");
            });

            // 58 snow
            Begin(T.Snow); Clumpy(new[] { C("F4FAFA"), C("FFFFFF"), C("E8F0F2"), C("DCE8EC") }, 0.3f);

            // 59 tnt side (white band in the middle), 60 tnt top, 61 tnt bottom
            Begin(T.TntSide);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                {
                    // Rows 5..10 form a light band; above and below it, every fourth column is a
                    // darker stripe.
                    Color32 c = (y >= 5 && y <= 10) ? C("E8E8E8") : ((x % 4 == 0) ? C("A52A1E") : C("D9382A"));
                    Set(x, y, c);
                }
            // TNT lettering (simple dark letters on the white band)
            int[] letters = { 0b111010010111, 0b010011010010, 0b010010110010, 0b010010010010 };
            // Each entry holds one 12-bit row, read most significant bit first; a set bit paints
            // column 2 + b on row 6 + r, so the shape covers x 2..13 and y 6..9 inside the band.
            for (int r = 0; r < 4; r++)
                for (int b = 0; b < 12; b++)
                    if (((letters[r] >> (11 - b)) & 1) != 0) Set(2 + b, 6 + r, C("1A1A1A"));
            Begin(T.TntTop); Noise(new[] { C("D9382A"), C("C8301F") });
            // A 4x4 square at x and y 6..9 in the middle of the top.
            for (int y = 6; y < 10; y++) for (int x = 6; x < 10; x++) Set(x, y, C("6E6E6E"));
            Begin(T.TntBottom); Noise(new[] { C("D9382A"), C("C8301F") });

            // 62 crafting table top, 63 crafting table side
            Begin(T.CraftingTop);
            Planks(new[] { C("A2834F"), C("B08F5A") }, C("6E5532"), C("8C6E3E"));
            // Frame, then grid lines at rows and columns 5 and 10 that split the inside into nine
            // 4x4 areas.
            Border(C("5B4428"));
            for (int i = 1; i < 15; i++) { Set(i, 5, C("6E5532")); Set(i, 10, C("6E5532")); Set(5, i, C("6E5532")); Set(10, i, C("6E5532")); }
            Begin(T.CraftingSide);
            Planks(new[] { C("A2834F"), C("B08F5A") }, C("6E5532"), C("8C6E3E"));
            // The top two rows form a rim; handles at x = 3 and 12 run over rows 4..9, each topped
            // by a two-pixel head on row 3.
            for (int x = 0; x < Tile; x++) { Set(x, 0, C("5B4428")); Set(x, 1, C("6A5130")); }
            for (int y = 4; y < 10; y++) { Set(3, y, C("8A8A8A")); Set(12, y, C("6E5532")); }
            Set(3, 3, C("B8B8B8")); Set(4, 3, C("B8B8B8"));
            Set(12, 3, C("8A6E3E")); Set(13, 3, C("8A6E3E"));

            // 64 furnace, 65 lit furnace front
            Begin(T.FurnaceTop); Stone();
            Begin(T.FurnaceFront);
            Cells(new[] { C("8A8A8A"), C("7C7C7C") }, C("4A4A4A"), 8, 1.12f);
            // The opening covers x 4..11 and y 8..13, with rows 8..10 dark and rows 11..13 in the
            // glow colour.
            for (int y = 8; y < 14; y++) for (int x = 4; x < 12; x++) Set(x, y, (y > 10) ? C("FF8A1E") : C("1A1A1A"));

            // 66 bookshelf
            Begin(T.Bookshelf);
            Planks(new[] { C("A2834F"), C("B08F5A") }, C("6E5532"), C("8C6E3E"));
            Color32[] bookC = { C("B02E26"), C("3C44AA"), C("5E7C16"), C("835432"), C("F9801D"), C("8932B8") };
            for (int shelf = 0; shelf < 2; shelf++)
                for (int x = 1; x < 15; x++)
                {
                    Color32 c = Pick(bookC);
                    // Books stand in columns 1..14 on two shelves: the first spans rows 2 or 3 to
                    // 6, the second rows 9 or 10 to 13. Each column is one random colour with its
                    // top pixel brightened by 1.2, and plank rows 0..1, 7..8, 14..15 and columns 0
                    // and 15 remain as the frame.
                    int top = 2 + shelf * 7 + rng.Next(0, 2);
                    for (int y = top; y < 7 + shelf * 7; y++) Set(x, y, y == top ? Shade(c, 1.2f) : c);
                }

            // 67 hay side, 68 hay top
            Begin(T.HaySide);
            // Rows 2 and 13 are binding bands across the bale.
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, (y == 2 || y == 13) ? C("8A3A1E") : Pick(new[] { C("C8A02A"), C("B8901E"), C("D8B43A"), C("A8801A") }));
            Begin(T.HayTop); Clumpy(new[] { C("C8A02A"), C("B8901E"), C("D8B43A"), C("8A6A14") }, 0.3f);

            // 69 pumpkin side, 70 pumpkin top, 71 jack o lantern
            Begin(T.PumpkinSide);
            // Every fourth column (0, 4, 8, 12) is a darker rib.
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, (x % 4 == 0) ? C("B8620E") : Pick(new[] { C("E38A1D"), C("D87C14"), C("EC9A2A") }));
            Begin(T.PumpkinTop); Clumpy(new[] { C("E38A1D"), C("D87C14") }, 0.2f);
            for (int y = 6; y < 10; y++) for (int x = 7; x < 9; x++) Set(x, y, C("5A6E1E"));
            Begin(T.JackOLantern);
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, (x % 4 == 0) ? C("B8620E") : Pick(new[] { C("E38A1D"), C("D87C14") }));
            // carved square eyes + crooked mouth
            foreach (var (ex, ey) in new[] { (4, 4), (5, 4), (4, 5), (5, 5), (10, 4), (11, 4), (10, 5), (11, 5) })
                Set(ex, ey, C("FFE878"));
            // The mouth is row 10 from x 3 to 12, with a second row under it that skips columns 3,
            // 6, 9 and 12, so the lower edge is jagged.
            for (int x = 3; x < 13; x++)
            {
                Set(x, 10, C("FFE878"));
                if (x % 3 != 0) Set(x, 11, C("FFD040"));
            }

            // 72 melon side, 73 melon top
            Begin(T.MelonSide);
            // Columns where x % 5 is 1 or 2 are light stripes, two pixels wide every five columns.
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, ((x % 5 == 1) || (x % 5 == 2)) ? C("A8C83A") : C("6E9A1E"));
            Begin(T.MelonTop); Clumpy(new[] { C("8AB02A"), C("6E9A1E"), C("A8C83A") }, 0.4f);

            // 74 white wool, 75 red wool
            Begin(T.WoolWhite); Clumpy(new[] { C("E9ECEC"), C("F5F7F7"), C("DCDFE0") }, 0.6f);
            Begin(T.WoolRed); Clumpy(new[] { C("A12722"), C("B02E26"), C("942020") }, 0.6f);

            // 76 cobweb, 77 rail
            Begin(T.Cobweb);
            Plant((x, y) =>
            {
                // Strands are both diagonals, the centre row and column 7, and a square ring: the
                // larger offset from 7.5 must be within 0.6 of 5, which holds at 4.5 and 5.5, so
                // the ring is two pixels thick.
                bool web = (x == y || x == Tile - 1 - y || x == 7 || y == 7 || Mathf.Abs(Mathf.Max(Mathf.Abs(x - 7.5f), Mathf.Abs(y - 7.5f)) - 5f) < 0.6f);
                return web ? C("E8E8E8", 230) : null;
            });
            Begin(T.Rail);
            Plant((x, y) =>
            {
                if (x == 3 || x == 12) return C("8A8A8A"); // rails
                // Each rail is two columns wide: a light inner column and a darker outer one.
                if (x == 2 || x == 13) return C("5E5E5E");
                if (y % 4 == 1 && x > 0 && x < Tile - 1) return C("6E5532"); // ties
                return null;
            });

            // 78 path top, 79 path side
            Begin(T.PathTop); Clumpy(new[] { C("9A7F44"), C("8E7440"), C("A68A4E"), C("847038") }, 0.4f);
            Begin(T.PathSide); Clumpy(dirtPal, 0.3f);
            // The top two rows carry the path colours over a dirt body.
            for (int x = 0; x < Tile; x++) { Set(x, 0, C("9A7F44")); Set(x, 1, C("8E7440")); }

            // 80 netherrack
            Begin(T.Netherrack); Clumpy(new[] { C("6F3534"), C("612A29"), C("7E3F3E"), C("552222"), C("8A4442") }, 0.6f);
            // 81 iron block / 82 gold block / 83 diamond block
            Begin(T.IronBlock); Noise(new[] { C("DCDCDC"), C("D0D0D0"), C("E6E6E6") }); Border(C("A8A8A8"));
            Begin(T.GoldBlock); Noise(new[] { C("F5DA2A"), C("FCE85C"), C("E8C81E") }); Border(C("C8A010"));
            Begin(T.DiamondBlock); Noise(new[] { C("62E8E0"), C("8CF2EC"), C("4ED4CC") }); Border(C("2EA8A0"));

            // 84 iron door (top half), spawner
            Begin(T.IronDoor); Noise(new[] { C("C8C8C8"), C("BEBEBE"), C("D2D2D2") }); Border(C("8A8A8A"));
            // A window panel in rows 2..5 and a striped lower panel in rows 9..13, both spanning x
            // 3..12, with a single handle pixel at (12, 8).
            for (int y = 2; y < 6; y++) for (int x = 3; x < 13; x++) Set(x, y, C("6E6E6E"));
            for (int y = 9; y < 14; y++) for (int x = 3; x < 13; x++) Set(x, y, (x % 3 == 0) ? C("9A9A9A") : C("B4B4B4"));
            Set(12, 8, C("5A5A5A"));
            Begin(T.Spawner);
            // Grid lines every 4 pixels with a semi-transparent dot at the centre of each cell;
            // everything else is transparent.
            Plant((x, y) => (x % 4 == 0 || y % 4 == 0) ? C("1F2A33")
                : ((x % 4 == 2 && y % 4 == 2) ? C("3A4A55", 200) : null));

            // 85 chest top, 86 chest front
            Color32[] chestPal = { C("A0722E"), C("946A28"), C("AA7A34") };
            Begin(T.ChestTop); Noise(chestPal); Border(C("4A3214"));
            Begin(T.ChestFront); Noise(chestPal); Border(C("4A3214"));
            // A lid line on row 5, then a 2x4 latch at x 7..8, y 4..7 drawn over it.
            for (int x = 1; x < 15; x++) Set(x, 5, C("4A3214"));
            for (int y = 4; y < 8; y++) for (int x = 7; x < 9; x++) Set(x, y, C("C8C8C8"));

            // 87 torch flame
            Begin(T.TorchFlame);
            Plant((x, y) =>
            {
                // The vertical offset is scaled by 0.7 before taking the distance, so each colour
                // zone is taller than it is wide; layers change at distances 2.2, 4 and 5.5 from
                // (7.5, 8), and the outer layer is slightly transparent.
                float d = new Vector2(x - 7.5f, (y - 8f) * 0.7f).magnitude;
                if (d < 2.2f) return C("FFFFC8");
                if (d < 4f) return C("FFD040");
                if (d < 5.5f) return C("FF8A1E", 220);
                return null;
            });

            // 88 cloud
            Begin(T.Cloud); Noise(new[] { C("FFFFFF"), C("F6F8FA") });

            // ---- creeper ----
            Color32[] creeperPal = { C("4C9E3A"), C("5DB84B"), C("3B7D2D"), C("6FC25C"), C("2F6A24"), C("8AC97A") };
            Begin(T.CreeperSkin); Clumpy(creeperPal, 0.35f);
            Begin(T.CreeperFace); Clumpy(creeperPal, 0.35f);
            // Face pixels choose between two dark colours by (x + y) % 3, giving slight variation
            // inside the features.
            foreach (var (ex, ey) in new[] {
                (2,4),(3,4),(2,5),(3,5), (4,4),(5,4),(4,5),(5,5), (10,4),(11,4),(10,5),(11,5), (12,4),(13,4),(12,5),(13,5),
                (6,8),(7,8),(8,8),(9,8),(6,9),(7,9),(8,9),(9,9), (4,10),(5,10),(10,10),(11,10),(4,11),(5,11),(10,11),(11,11),
                (6,10),(7,10),(8,10),(9,10),(6,11),(7,11),(8,11),(9,11), (4,12),(5,12),(10,12),(11,12),(4,13),(5,13),(10,13),(11,13) })
                Set(ex, ey, (ex + ey) % 3 == 0 ? C("1A1A1A") : C("0A0A0A"));

            // ---- cake ----
            Begin(T.CakeTop); Noise(new[] { C("F4F0EC"), C("FFFFFF"), C("E8E2DC") });
            foreach (var (ex, ey) in new[] { (3, 3), (11, 4), (6, 9), (12, 11), (4, 12), (8, 6) })
                Set(ex, ey, C("D11F1F"));
            Begin(T.CakeSide);
            // The top five rows are frosting with dots on row 4 at every third column; the rows
            // below are sponge.
            for (int y = 0; y < Tile; y++)
                for (int x = 0; x < Tile; x++)
                    Set(x, y, y < 5 ? ((y == 4 && x % 3 == 0) ? C("D11F1F") : C("F4F0EC"))
                        : Pick(new[] { C("B8723E"), C("A8642F"), C("C47E48") }));
            Begin(T.CakeBottom); Noise(new[] { C("B8723E"), C("A8642F") });

            // ---- finalize ----
            atlas = new Texture2D(Size, Size, TextureFormat.RGBA32, mipChain: true)
            {
                name = "MinecraftMoonAtlas",
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                anisoLevel = 0,
            };
            // SetPixels32 takes rows bottom-up, the order Set wrote in; the atlas was created with
            // a mip chain, point filtering and clamped wrap.
            atlas.SetPixels32(px);
            // Uploads the pixels and rebuilds the mip levels; makeNoLongerReadable false keeps the
            // CPU copy that TileTexture reads back with GetPixels32.
            atlas.Apply(updateMipmaps: true, makeNoLongerReadable: false);
            // Keeps the atlas from being freed by Resources.UnloadUnusedAssets when no scene
            // object references it.
            atlas.hideFlags = HideFlags.DontUnloadUnusedAsset;
            // Releases the staging buffer; Set and Get would fail from here on, but Build only
            // runs while atlas is null.
            px = null;
        }

        /// <summary>Small pixel-art sun for the custom sky.</summary>
        public static Texture2D Sun()
        {
            // A standalone 16x16 texture, separate from the atlas; each call creates a new one.
            var t = new Texture2D(16, 16, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                {
                    // Square distance from the centre: d = 0.5..4.5 (a 10x10 core) is pale, 5.5
                    // and 6.5 form a two-pixel ring, and the outer ring at 7.5 has alpha 0.
                    float d = Mathf.Max(Mathf.Abs(x - 7.5f), Mathf.Abs(y - 7.5f));
                    var c = d < 4.6f ? new Color(1f, 1f, 0.85f) : (d < 6.6f ? new Color(1f, 0.93f, 0.55f) : new Color(1f, 0.85f, 0.35f, 0f));
                    t.SetPixel(x, y, c);
                }
            // Apply uploads the SetPixel writes made above.
            t.Apply();
            return t;
        }

        /// <summary>An upscaled preview of a single tile (for item icons / UI).</summary>
        public static Texture2D TileTexture(T tile, int scale = 8)
        {
            // Reading Atlas builds it if needed, and GetPixels32 below copies the whole 256x256
            // array on every call.
            var a = Atlas;
            int idx = (int)tile;
            int tx = (idx % Tiles) * Tile;
            int ty = (idx / Tiles) * Tile;
            var res = new Texture2D(Tile * scale, Tile * scale, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
            var colors = a.GetPixels32();
            var outp = new Color32[Tile * scale * Tile * scale];
            for (int y = 0; y < Tile * scale; y++)
                for (int x = 0; x < Tile * scale; x++)
                {
                    // Nearest-neighbour upscale: integer division maps each scale x scale block of
                    // output pixels to one source pixel. Both textures are bottom-up, so output
                    // row 0 reads the tile's bottom row with no flip. Example: scale 8, output
                    // (20, 3) reads atlas column tx + 2 and row Size - ty - 16.
                    int sx = tx + x / scale;
                    int sy = (Size - (ty + Tile)) + y / scale;
                    outp[y * Tile * scale + x] = colors[sy * Size + sx];
                }
            res.SetPixels32(outp);
            // Returns a new texture on every call; nothing here caches or destroys it.
            res.Apply();
            return res;
        }
    }
}
