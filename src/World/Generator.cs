/*
 * Builds a complete voxel world from one integer seed. Generate creates a Generator that holds a
 * seeded System.Random and two Perlin offsets, then runs terrain, caves, ores, structures, roads
 * and vegetation in that order, each writing into the same VoxelWorld. The passes share several
 * pieces of state. Every pass draws from the same random stream, so adding, removing or reordering
 * a draw changes everything generated after it. The reserved column mask is filled by structures
 * and roads and read by vegetation, and the biome grid is filled by Terrain and read by
 * Vegetation. Besides blocks, the world also collects lights, torches, lava and water zones, chest
 * positions and named points with rotations for other code to use.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MinecraftMoon.World
{
    /// <summary>
    /// Procedurally builds the voxel world. Everything is deterministic from the
    /// seed, so every client ends up with the exact same map.
    ///
    /// Layout (world coordinates, see VoxelWorld for the bounds mapping) :
    ///   - Arriving ship near the origin, the dropship west of it
    ///   - Mountain to the north-west with a cavern at its foot
    ///   - Mine entrance to the west, village to the south-west
    ///   - Lake to the north-east, desert pyramid and nether portal to the south-east
    /// </summary>
    internal class Generator
    {
        /// <summary>
        /// Site centres in world coordinates. The Vector2 x is world X and its y is world Z, which
        /// is how Dist reads it. VoxelWorld.BX and BZ turn them into block indices.
        /// </summary>
        public static readonly Vector2 Ship      = new Vector2(2f, -14f);
        public static readonly Vector2 Dropship  = new Vector2(-39.2f, -3.6f);
        public static readonly Vector2 Mountain  = new Vector2(-98f, 60f);
        public static readonly Vector2 CaveSite  = new Vector2(-102f, 24f);
        public static readonly Vector2 Village   = new Vector2(-50f, -88f);
        public static readonly Vector2 PortalSite= new Vector2(100f, -60f);
        public static readonly Vector2 Desert    = new Vector2(50f, -114f);
        public static readonly Vector2 Lake      = new Vector2(74f, 40f);
        /// <summary>
        /// The mine entrance is given as two floats rather than a Vector2. Both HeightAt (which
        /// lowers a corridor of land) and MineEntrance (which builds on it) read these values.
        /// </summary>
        public const  float MineX = -60f, MineZ = 32f;

        // Columns kept free of vegetation (sites, roads, buildings).
        private readonly bool[,] reserved = new bool[VoxelWorld.Size, VoxelWorld.Size];
        /// <summary>
        /// One biome code per column, indexed by block indices [x, z]. Terrain writes it and
        /// Vegetation reads it.
        /// </summary>
        private readonly byte[,] biome = new byte[VoxelWorld.Size, VoxelWorld.Size];

        /// <summary>
        /// Ground and water levels come from VoxelWorld, so terrain, sites and world bounds all
        /// agree on them.
        /// </summary>
        private const int H0 = VoxelWorld.H0;    // base ground level
        private const int Sea = VoxelWorld.Sea;  // water level

        // biomes
        private const byte Plains = 0, Forest = 1, DesertB = 2, Mount = 3, Nether = 4, Beach = 5;

        /// <summary>
        /// The single world that every pass writes into and Generate returns.
        /// </summary>
        private readonly VoxelWorld w;
        /// <summary>
        /// One shared stream for the whole generation. Results are reproducible only while the
        /// passes draw from it in the same order and the same number of times.
        /// </summary>
        private readonly System.Random rnd;
        /// <summary>
        /// Seed-derived offsets added to every Perlin sample in P. This shifts the relief per seed
        /// without changing the shapes the formulas give.
        /// </summary>
        private readonly float noiseX, noiseZ;
        /// <summary>
        /// Written by Tunnel when the cave tunnel breaks through the surface, and read by Caves
        /// right after. If the tunnel never surfaces, the field keeps its default value.
        /// </summary>
        private Vector3 tunnelMouth;

        /// <summary>
        /// The pass order matters. Caves and Ores need the filled terrain. Structures overwrite any
        /// ore in their footprint. Roads are laid over the finished sites. Vegetation runs last so
        /// that it can skip the columns reserved by sites and roads.
        /// </summary>
        public static VoxelWorld Generate(int seed)
        {
            // Timed only for the log line below.
            var sw = Stopwatch.StartNew();
            var g = new Generator(seed);
            g.Terrain();
            g.Caves();
            g.Ores();
            g.Structures();
            g.Paths();
            g.Vegetation();
            // The log message is in French. It reports the time and how many lights and torches
            // were registered.
            Plugin.Log.LogInfo($"Monde généré en {sw.ElapsedMilliseconds} ms ({g.w.Lights.Count} lumières, {g.w.Torches.Count} torches).");
            return g.w;
        }

        /// <summary>
        /// Sets up the empty world, the random stream and the noise offsets. No generation happens
        /// until Generate calls the passes.
        /// </summary>
        private Generator(int seed)
        {
            w = new VoxelWorld();
            rnd = new System.Random(seed);
            // Seed 12345 gives noiseX = 345 * 1.37 + 100 = 572.65 and noiseZ = 12 * 0.91 + 200 =
            // 210.92. Negative seeds give negative remainders, so noiseX can fall below 100. Seeds
            // that differ by a multiple of 1,000,000 get the same offsets, hence the same relief,
            // and differ only in the random draws.
            noiseX = (seed % 1000) * 1.37f + 100f;
            noiseZ = ((seed / 1000) % 1000) * 0.91f + 200f;
        }

        // ------------------------------------------------------------------ noise

        private float P(float x, float z) => Mathf.PerlinNoise(x + noiseX, z + noiseZ);

        /// <summary>
        /// Fractal noise: sums oct Perlin samples, halving the amplitude and doubling the frequency
        /// each octave. Each octave is shifted by i*17.3 and -i*9.1 so the octaves do not line up.
        /// Dividing by the total amplitude keeps the result in the single-sample range. For
        /// example, with oct = 4 the divisor is 1 + 0.5 + 0.25 + 0.125 = 1.875.
        /// </summary>
        private float Fbm(float x, float z, int oct)
        {
            float s = 0, a = 1, tot = 0, f = 1;
            for (int i = 0; i < oct; i++)
            {
                s += a * P(x * f + i * 17.3f, z * f - i * 9.1f);
                tot += a; a *= 0.5f; f *= 2f;
            }
            return s / tot;
        }

        /// <summary>
        /// Horizontal distance in the X-Z plane; p.y stands for world Z.
        /// </summary>
        private static float Dist(float x, float z, Vector2 p) => (float)Math.Sqrt((x - p.x) * (x - p.x) + (z - p.y) * (z - p.y));

        /// <summary>
        /// Clamped smoothstep, 3t² - 2t³. Inputs outside 0..1 clamp to 0 or 1. For example, t =
        /// 0.25 gives 0.0625 * 2.5 = 0.15625, and t = 0.5 gives 0.5.
        /// </summary>
        private static float Smooth(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        /// <summary>
        /// Pulls a height towards target around centre c. Beyond outer the height is unchanged,
        /// inside inner it is exactly target, and between the two it blends by smoothstep. For the
        /// ship (inner 27, outer 46), a point 36.5 away gives t = (46 - 36.5) / 19 = 0.5, so the
        /// height ends up halfway to H0.
        /// </summary>
        private static float Flatten(float h, float x, float z, Vector2 c, float inner, float outer, float target)
        {
            float d = Dist(x, z, c);
            if (d >= outer) return h;
            return Mathf.Lerp(h, target, Smooth((outer - d) / (outer - inner)));
        }

        /// <summary>Noisy distance to the desert centre.</summary>
        private float DesertMask(float x, float z)
            => Dist(x, z, Desert) + ((P(x / 22f, z / 22f) - 0.5f) * 22f);

        // --------------------------------------------------------------- terrain

        private float HeightAt(float x, float z)
        {
            // base rolling land
            float h = H0 + (Fbm(x / 52f, z / 52f, 4) - 0.5f) * 8f
                         + (P(x / 13f + 50f, z / 13f) - 0.5f) * 2f;

            // gentle foothill rises to the north
            h += Mathf.Max(0f, P(x / 64f + 30f, z / 64f + 30f) - 0.45f) * 22f * Smooth((z + 10f) / 40f);

            // mountain (north-west)
            float dm = Dist(x, z, Mountain);
            // HeightAt stacks rolling land, northern foothills, a mountain, an edge rim, desert
            // dunes and a lake basin, then flattens the hand-made sites last so they override the
            // natural relief. The ridge term, 1 - |2p - 1|, peaks where the noise is 0.5, which
            // carves ridge lines into the mountain. It scales the peak by a factor between 0.72
            // and 1.17.
            float ridge = 1f - Mathf.Abs(P(x / 24f + 7f, z / 24f + 3f) * 2f - 1f);
            // Gaussian falloff from the mountain centre. At 48 blocks away, exp(-1) ≈ 0.37, so the
            // mountain adds about 17 blocks times the ridge factor there.
            h += 46f * Mathf.Exp(-(dm / 48f) * (dm / 48f)) * (0.72f + 0.45f * ridge);

            // a rocky rim rises towards the world edges
            float edge = Mathf.Min(Mathf.Min(x - VoxelWorld.Min, VoxelWorld.Max - x),
                                   Mathf.Min(z - VoxelWorld.Min, VoxelWorld.Max - z));
            // edge is the distance to the nearest world bound. Within 36 blocks of it the rim
            // grows quadratically. At the bound itself f = 1 and the rise is 37.5 to 62.5 blocks
            // depending on noise; 18 blocks in, f = 0.5 and it is a quarter of that.
            if (edge < 36f)
            {
                float f = (36f - edge) / 36f;
                h += f * f * 50f * (0.75f + 0.5f * P(x / 18f + 3f, z / 18f + 9f));
            }

            // desert is flat dunes
            float de = DesertMask(x, z);
            // Uses the noisy desert distance so the border wobbles. The blend to dunes starts at
            // 52 and is complete from 38 inward, because (52 - 38) / 14 = 1.
            if (de < 52f)
            {
                // Dune height wavers between 20 and 24 around a fixed level, independent of H0.
                float dune = 22f + (P(x / 11f + 4f, z / 15f + 2f) - 0.5f) * 4f;
                h = Mathf.Lerp(h, dune, Smooth((52f - de) / 14f));
            }

            // lake : underwater basin
            float dl = Dist(x, z, Lake);
            // The lake radius varies with noise between 19 and 33 blocks.
            float lakeHalf = 26f + (P(x / 17f + 11f, z / 17f + 5f) - 0.5f) * 14f;
            // A 10-block ring outside the radius blends the land down to the shoreline height Sea
            // + 1.2. Inside the radius, the height is replaced outright by a bowl. At the centre
            // it reaches Sea + 0.4 - 8.2 = Sea - 7.8, and at the rim Sea - 0.8.
            if (dl < lakeHalf + 10f)
            {
                h = Mathf.Lerp(h, Sea + 1.2f, Smooth((lakeHalf + 10f - dl) / 10f));
                if (dl < lakeHalf)
                    h = Sea + 0.4f - (1.2f + (1f - dl / lakeHalf) * 7f);
            }

            // flattens for the hand-made sites (after all the natural relief)
            h = Flatten(h, x, z, Ship, 27f, 46f, H0);
            // Each flatten sees the result of the previous one, so where two sites overlap the
            // later call decides.
            h = Flatten(h, x, z, Dropship, 8f, 16f, H0);
            h = Flatten(h, x, z, Village, 30f, 46f, H0 + 1);
            h = Flatten(h, x, z, PortalSite, 9f, 20f, H0 + 5);

            // entrance to the mine, a low cliff against the west wall
            if (x > MineX - 0.5f)
            {
                // Only columns east of the mine reach this block. band is 1 within 5 blocks of
                // MineZ and 0 beyond 9. toW is 0 at x = -26 and 1 from x = -38 westward. Together
                // they level a strip at H0 + 1 that runs west up to the cliff MineEntrance builds.
                float dz = Mathf.Abs(z - MineZ);
                float band = Smooth((9f - dz) / 4f);
                float toW = Smooth((-26f - x) / 12f);
                h = Mathf.Lerp(h, H0 + 1, band * toW);
            }
            return h;
        }

        /// <summary>
        /// Two passes over the grid. All heights must exist before the second pass, which compares
        /// each column with its four neighbours to get the slope.
        /// </summary>
        private void Terrain()
        {
            int S = VoxelWorld.Size;

            for (int i = 0; i < S; i++)
            for (int k = 0; k < S; k++)
            {
                // Column i, k is sampled at its centre. Block index 0 maps to world VoxelWorld.Min
                // + 0.5.
                float x = i + VoxelWorld.Min + 0.5f, z = k + VoxelWorld.Min + 0.5f;
                // The rounded height is clamped to 4..90, so every column has solid ground above
                // the bedrock layers.
                w.Height[i, k] = Mathf.Clamp(Mathf.RoundToInt(HeightAt(x, z)), 4, 90);
            }

            for (int i = 0; i < S; i++)
            for (int k = 0; k < S; k++)
            {
                float x = i + VoxelWorld.Min + 0.5f, z = k + VoxelWorld.Min + 0.5f;
                int h = w.Height[i, k];
                // Slope is the largest height step to the four neighbours. Columns on the grid
                // border keep slope 0.
                int slope = 0;
                if (i > 0 && k > 0 && i < S - 1 && k < S - 1)
                    slope = Mathf.Max(Mathf.Max(Math.Abs(w.Height[i + 1, k] - h), Math.Abs(w.Height[i - 1, k] - h)),
                                      Mathf.Max(Math.Abs(w.Height[i, k + 1] - h), Math.Abs(w.Height[i, k - 1] - h)));

                // The 42-block desert threshold is tighter than the 52 used for the dune blend.
                // The outer part of the blend ring therefore keeps its neighbouring biome's
                // materials.
                bool inDesert = DesertMask(x, z) < 42f;
                bool inLake = Dist(x, z, Lake) < 46f;

                // Biome priority is desert, then beach, then mountain, then forest, and plains
                // otherwise. The nether check runs afterwards and overrides any of them within a
                // noisy radius of 9 to 14 blocks.
                byte bio = Plains;
                if (inDesert) bio = DesertB;
                else if (h <= Sea + 1 && inLake) bio = Beach;
                else if (h > 36 || Dist(x, z, Mountain) < 60f && h > 30) bio = Mount;
                else if (P(x / 46f + 70f, z / 46f) > 0.52f && z > -40f) bio = Forest;
                if (Dist(x, z, PortalSite) < 9f + P(x / 4f, z / 4f) * 5f) bio = Nether;
                biome[i, k] = bio;

                // bedrock base
                w.Set(i, 0, k, B.Bedrock);
                // One random draw per column decides whether bedrock also fills y = 1.
                if (rnd.NextDouble() < 0.5) w.Set(i, 1, k, B.Bedrock);

                for (int y = 1; y <= h; y++)
                {
                    // Skips the bedrock just placed at y = 1, so the column materials start above
                    // it when present.
                    if (w.Get(i, y, k) == B.Bedrock) continue;
                    int depth = h - y;
                    B b = B.Stone;
                    switch (bio)
                    {
                        case DesertB:
                            b = depth < 4 ? B.Sand : B.Sandstone; break;
                        case Beach:
                            // Beach top layers: clay on submerged columns where the noise is above
                            // 0.62, otherwise gravel below height 17, otherwise sand.
                            b = depth < 3 ? (h < Sea && P(x / 6f, z / 6f) > 0.62f ? B.Clay : (h < 17 ? B.Gravel : B.Sand)) : B.Stone; break;
                        case Nether:
                            b = depth < 3 ? B.Netherrack : B.Stone;
                            // Because of &&, the magma draw happens only for the surface block, so
                            // one draw is spent per nether column.
                            if (depth == 0 && rnd.NextDouble() < 0.06) b = B.Magma;
                            break;
                        case Mount:
                            // Steep (slope 3 or more) or high (above 55) mountain columns are bare
                            // stone. Otherwise they get grass, or snowy grass above 48, over two
                            // layers of dirt.
                            if (slope >= 3 || h > 55) b = B.Stone;
                            else b = depth == 0 ? (h > 48 ? B.SnowyGrass : B.Grass) : (depth < 3 ? B.Dirt : B.Stone);
                            // Caps gentle stone peaks with snow. For example, h = 60 with slope 2
                            // gives stone from the line above, which becomes snow here.
                            if (depth == 0 && h > 52 && b == B.Stone && slope < 4) b = B.Snow;
                            break;
                        default: // plains / forest
                            // Submerged plains and forest floors get two layers of gravel or dirt
                            // chosen by noise. Dry land gets grass, or bare stone where slope is 4
                            // or more.
                            if (h < Sea) b = depth < 2 ? (P(x / 5f, z / 5f) > 0.55f ? B.Gravel : B.Dirt) : B.Stone;
                            else b = depth == 0 ? (slope >= 4 ? B.Stone : B.Grass) : (depth < 4 ? B.Dirt : B.Stone);
                            break;
                    }
                    w.Set(i, y, k, b);
                }
                // Every column whose surface lies below Sea is filled with water up to Sea, in any
                // biome.
                for (int y = h + 1; y <= Sea; y++) w.Set(i, y, k, B.Water);
            }
        }

        // ------------------------------------------------------------------ caves

        private void Caves()
        {
            // one big cavern at the foot of the mountain
            int ccx = VoxelWorld.BX(CaveSite.x);
            // Carves one cavern around CaveSite with a fixed floor height of 27. It sinks a lava
            // pool, decorates the walls with ores and torches, places a stash, and digs an exit
            // tunnel. Each step reads the blocks the earlier ones left.
            int ccz = VoxelWorld.BZ(CaveSite.y);
            int floor = 27;

            // subtract an ellipsoid
            for (int x = ccx - 12; x <= ccx + 12; x++)
            for (int z = ccz - 12; z <= ccz + 12; z++)
            for (int y = floor - 7; y <= floor + 8; y++)
            {
                // Ellipsoid with semi-axes 10.5 (x), 6.5 (y) and 10 (z). Noise moves the threshold
                // by up to ±0.225, which roughens the walls.
                float dx = (x - ccx) / 10.5f, dy = (y - floor) / 6.5f, dz = (z - ccz) / 10f;
                float jit = (P(x / 5f + 3f, z / 5f + y / 7f) - 0.5f) * 0.45f;
                // Nothing at or below H0 is carved, which flattens the cavern's lower part.
                if (dx * dx + dy * dy + dz * dz < 1f + jit)
                    if (y > H0) w.Set(x, y, z, B.Air);
            }
            // a small lava pool sunk into the cavern floor
            for (int x = ccx - 2; x <= ccx + 3; x++)
            for (int z = ccz - 1; z <= ccz + 3; z++)
            {
                // Keeps cells within √7.5 ≈ 2.7 blocks of (ccx + 0.5, ccz + 1), giving a roughly
                // round pool inside the 6 by 5 loop box.
                float dx = x - ccx - 0.5f, dz = z - ccz - 1f;
                if (dx * dx + dz * dz >= 7.5f) continue;
                w.Set(x, H0, z, B.Lava);
                w.Set(x, H0 - 1, z, B.Lava);
                w.Set(x, Sea, z, B.Stone);
            }
            // Registers the pool's volume in LavaZones, centred on the pool, for use outside
            // generation.
            w.LavaZones.Add(new Bounds(VoxelWorld.ToWorld(ccx + 0.5f, H0 + 0.6f, ccz + 1.5f),
                                       new Vector3(6f, 1.4f, 5f)));
            w.AddLight(ccx + 0.5f, H0 + 3f, ccz + 1.5f, new Color(1f, 0.55f, 0.15f), 16f, 6f);

            // ores and a few ceiling torches around the cavern, after the carving
            for (int x = ccx - 12; x <= ccx + 12; x++)
            for (int z = ccz - 12; z <= ccz + 12; z++)
            for (int y = H0 + 1; y <= floor + 9; y++)
            {
                // Runs after the carving so that ceilings and walls touching the new air are
                // detected.
                if (w.Get(x, y, z) != B.Stone) continue;
                bool ceiling = w.Get(x, y - 1, z) == B.Air;
                bool nearVoid = w.Get(x + 1, y, z) == B.Air || w.Get(x - 1, y, z) == B.Air ||
                                w.Get(x, y, z + 1) == B.Air || w.Get(x, y, z - 1) == B.Air;
                // One draw per stone block. A ceiling block above floor + 2 becomes a torch at r <
                // 0.1. Otherwise an exposed block becomes coal (3.5%), iron (3.5%), lapis (2%) or
                // emerald (2%). A low ceiling block with r < 0.1 falls through to the ore tests.
                double r = rnd.NextDouble();
                if (ceiling && y > floor + 2 && r < 0.1) w.Set(x, y, z, B.Torch);
                else if (nearVoid && r < 0.035) w.Set(x, y, z, B.CoalOre);
                else if (nearVoid && r < 0.07)  w.Set(x, y, z, B.IronOre);
                else if (nearVoid && r < 0.09)  w.Set(x, y, z, B.LapisOre);
                else if (nearVoid && r < 0.11)  w.Set(x, y, z, B.EmeraldOre);
            }

            // lanterns and a stash at the lowest point
            w.AddLight(ccx - 6, floor + 5, ccz - 4, new Color(1f, 0.85f, 0.55f), 14f, 3f);
            w.AddLight(ccx + 6, floor + 5, ccz + 5, new Color(1f, 0.85f, 0.55f), 14f, 3f);
            // The stash: a stone-brick block, six cobble blocks at random spots, then the chest.
            // The chest is placed after the rubble so a rubble block cannot land on its cell.
            w.Set(ccx - 6, floor - 4, ccz + 5, B.StoneBricks);
            for (int i = 0; i < 6; i++)
                w.Set(ccx - 8 + rnd.Next(0, 5), floor - 4 + rnd.Next(0, 3), ccz + 3 + rnd.Next(0, 5), B.Cobble);
            Chest(ccx - 5, floor - 4, ccz + 5);
            w.Set(ccx - 5, floor - 3, ccz + 5, B.Air);     // the rubble leaves the chest's top free

            // a straight tunnel running south until it reaches the surface
            Tunnel(new Vector3Int(ccx, floor - 5, ccz - 8), new Vector3Int(0, 0, -1), 4, 4, 40, B.Air, false);

            // points of interest
            w.Points["cave"] = VoxelWorld.StandOn(ccx - 3, H0, ccz - 5);
            // The camera target sits above the lava pool's area.
            w.Points["cave_look"] = VoxelWorld.ToWorld(ccx + 0.5f, floor - 4, ccz + 1.5f);
            w.Points["cave_mouth"] = tunnelMouth;
        }

        /// <summary>
        /// Digs a width by height passage from start along dir, one slice per step. Under each
        /// cell, air or water is replaced by cobble so the floor is walkable. The tunnel stops once
        /// the terrain height at the slice is no higher than its floor, records that spot in
        /// tunnelMouth, and returns the number of steps taken.
        /// </summary>
        private int Tunnel(Vector3Int start, Vector3Int dir, int width, int height, int maxLen, B fill, bool supports)
        {
            // side is dir turned a quarter in the horizontal plane. For dir (0, 0, -1) it is (-1,
            // 0, 0). With width 4 and left = 2, the offsets run from -2 to 1.
            Vector3Int side = new Vector3Int(dir.z, 0, -dir.x);
            int left = width / 2;
            int len = 0;
            for (; len < maxLen; len++)
            {
                var c = start + dir * len;
                for (int s = -left; s <= width - 1 - left; s++)
                {
                    var p = c + side * s;
                    w.Set(p.x, c.y - 1, p.z, (w.Get(p.x, c.y - 1, p.z) == B.Air || w.Get(p.x, c.y - 1, p.z) == B.Water) ? B.Cobble : w.Get(p.x, c.y - 1, p.z));
                    for (int h = 0; h < height; h++)
                        w.Set(p.x, c.y + h, p.z, fill);
                }
                // Indices are clamped so a tunnel running off the grid still reads a height. The
                // len > 2 test keeps the first slices, which start inside the cavern, from
                // counting as the surface.
                if (w.Height[Mathf.Clamp(c.x, 0, VoxelWorld.Size - 1), Mathf.Clamp(c.z, 0, VoxelWorld.Size - 1)] <= c.y && len > 2)
                {
                    tunnelMouth = VoxelWorld.StandOn(c.x, c.y - 1, c.z);
                    break;
                }
            }
            return len;
        }

        // ------------------------------------------------------------------- ores

        private void Ores()
        {
            // Scans every stone block from y = 2 up to the column's height, skipping the border
            // columns. Only stone with at least one non-solid neighbour (the four sides or above)
            // can become ore, so ore appears on surfaces and cave walls rather than deep inside
            // the rock.
            for (int x = 1; x < VoxelWorld.Size - 1; x++)
            for (int z = 1; z < VoxelWorld.Size - 1; z++)
            {
                int top = w.Height[x, z];
                for (int y = 2; y <= top; y++)
                {
                    if (w.Get(x, y, z) != B.Stone) continue;
                    bool exposed = Blocks.IsSolid(w.Get(x + 1, y, z)) == false || Blocks.IsSolid(w.Get(x - 1, y, z)) == false ||
                                   Blocks.IsSolid(w.Get(x, y + 1, z)) == false || Blocks.IsSolid(w.Get(x, y, z + 1)) == false ||
                                   Blocks.IsSolid(w.Get(x, y, z - 1)) == false;
                    if (!exposed) continue;
                    // One draw per exposed stone with cumulative thresholds. When a height
                    // condition fails, the test falls through to the next branch. At y = 20 a draw
                    // of 0.055 gives gold; at y = 40 the same draw gives no ore.
                    double r = rnd.NextDouble();
                    B ore = B.Air;
                    if (r < 0.035) ore = B.CoalOre;
                    else if (r < 0.052) ore = B.IronOre;
                    else if (r < 0.057 && y < 35) ore = B.GoldOre;
                    else if (r < 0.061 && y > 41) ore = B.EmeraldOre;
                    else if (r < 0.064 && y < 31) ore = B.LapisOre;
                    else if (r < 0.0655 && y < 29) ore = B.DiamondOre;
                    if (ore == B.Air) continue;
                    w.Set(x, y, z, ore);
                    // Coal spreads 1 to 4 extra times and other ores 0 to 2. Each extra block goes
                    // to a random cell of the surrounding 3×3×3 cube and only replaces stone.
                    int cluster = ore == B.CoalOre ? rnd.Next(1, 5) : rnd.Next(0, 3);
                    for (int i = 0; i < cluster; i++)
                    {
                        int nx = x + rnd.Next(-1, 2), ny = y + rnd.Next(-1, 2), nz = z + rnd.Next(-1, 2);
                        if (w.Get(nx, ny, nz) == B.Stone) w.Set(nx, ny, nz, ore);
                    }
                }
            }
        }

        // -------------------------------------------------------------- vegetation

        private void Vegetation()
        {
            // Visits each column at least three blocks from the grid border, which covers the
            // widest canopy (radius 3) placed around a trunk. Reserved columns and tops at 84 or
            // above are skipped. A column gets at most one kind of growth: a tree, ground cover,
            // cactus or dead bush, sugar cane, or a lily pad.
            for (int x = 3; x < VoxelWorld.Size - 3; x++)
            for (int z = 3; z < VoxelWorld.Size - 3; z++)
            {
                if (reserved[x, z]) continue;
                float wx = x + VoxelWorld.Min + 0.5f, wz = z + VoxelWorld.Min + 0.5f;
                int y0 = w.TopSolid(x, z, false);
                if (y0 < 0 || y0 >= 84) continue;
                if (w.Get(x, y0 + 1, z) != B.Air) continue;      // something already stands there

                B surface = w.Get(x, y0, z);
                float distShip = Dist(wx, wz, Ship);
                byte bio = biome[x, z];

                if (surface == B.Grass || surface == B.SnowyGrass)
                {
                    // Tree chance per grass column: 4.5% in forest, 2% in mountains, 0.4%
                    // elsewhere. It is zero within 40 blocks of the ship, 14 of the dropship and
                    // 44 of the village.
                    float density = bio == Forest ? 0.045f : (bio == Mount ? 0.02f : 0.004f);
                    if (distShip < 40f || Dist(wx, wz, Dropship) < 14f || Dist(wx, wz, Village) < 44f) density = 0f;
                    // SpaceForTree runs only when the draw passes, thanks to &&.
                    if (rnd.NextDouble() < density && SpaceForTree(x, y0, z))
                    {
                        // Spruce on mountains, snowy grass or above height 35. Otherwise birch
                        // where a broad noise field is above 0.55, and oak everywhere else.
                        if (bio == Mount || surface == B.SnowyGrass || y0 > 35) SpruceTree(x, y0 + 1, z);
                        else if (P(wx / 30f + 40f, wz / 30f) > 0.55f) BirchTree(x, y0 + 1, z);
                        else OakTree(x, y0 + 1, z);
                        // A column that gets a tree gets no ground cover.
                        continue;
                    }
                    if (surface == B.SnowyGrass) continue;
                    double rp = rnd.NextDouble();
                    float patch = P(wx / 9f + 90f, wz / 9f + 40f);
                    // Within 22 blocks of the ship, adding 0.1 to rp thins the tall grass. A raw
                    // draw must then fall below 0.06 to produce it.
                    if (distShip < 22f) rp += 0.1;
                    // Tall grass at rp < 0.16. Then flowers (55% poppy) inside noise patches above
                    // 0.62 up to 0.24. Then forest mushrooms up to 0.255. Then, on plains more
                    // than 30 blocks from the ship, a pumpkin or melon when rp exceeds 0.995.
                    if (rp < 0.16) w.Set(x, y0 + 1, z, B.TallGrass);
                    else if (patch > 0.62f && rp < 0.24) w.Set(x, y0 + 1, z, rnd.NextDouble() < 0.55 ? B.Poppy : B.Dandelion);
                    else if (bio == Forest && rp < 0.255) w.Set(x, y0 + 1, z, rnd.NextDouble() < 0.5 ? B.MushroomRed : B.MushroomBrown);
                    else if (bio == Plains && rp > 0.995 && distShip > 30f) w.Set(x, y0 + 1, z, rnd.NextDouble() < 0.6 ? B.Pumpkin : B.Melon);
                }
                else if (surface == B.Sand && bio == DesertB)
                {
                    // Cactus at r < 0.008 if the four sides are open, 1 to 3 blocks tall. A cactus
                    // draw on a crowded spot falls through to the dead-bush branch, since r is
                    // also below 0.02.
                    double r = rnd.NextDouble();
                    if (r < 0.008 && Isolated(x, y0 + 1, z))
                    {
                        int h = rnd.Next(1, 4);
                        for (int i = 1; i <= h; i++) w.Set(x, y0 + i, z, B.Cactus);
                    }
                    else if (r < 0.02) w.Set(x, y0 + 1, z, B.DeadBush);
                }
                else if ((surface == B.Sand || surface == B.Grass) && bio == Beach)
                {
                    // Sugar cane only on beach blocks with water beside them at the same level, at
                    // 18%, 1 to 3 blocks tall.
                    if (w.Get(x + 1, y0, z) == B.Water || w.Get(x - 1, y0, z) == B.Water ||
                        w.Get(x, y0, z + 1) == B.Water || w.Get(x, y0, z - 1) == B.Water)
                        if (rnd.NextDouble() < 0.18)
                        {
                            int h = rnd.Next(1, 4);
                            for (int i = 1; i <= h; i++) w.Set(x, y0 + i, z, B.SugarCane);
                        }
                }
                else if (surface == B.Water && w.Get(x, y0 - 1, z) == B.Water && rnd.NextDouble() < 0.012)
                    w.Set(x, y0 + 1, z, B.LilyPad);
            }
        }

        /// <summary>
        /// True when all four horizontal neighbours at that height are air.
        /// </summary>
        private bool Isolated(int x, int y, int z)
        {
            return w.Get(x + 1, y, z) == B.Air && w.Get(x - 1, y, z) == B.Air &&
                   w.Get(x, y, z + 1) == B.Air && w.Get(x, y, z - 1) == B.Air;
        }

        /// <summary>
        /// A tree needs its 5×5 footprint free of reserved columns. The 7 blocks above each of
        /// those columns may hold only air, tall grass, poppies or dandelions.
        /// </summary>
        private bool SpaceForTree(int x, int y, int z)
        {
            for (int dx = -2; dx <= 2; dx++)
            for (int dz = -2; dz <= 2; dz++)
            {
                // Clamped so footprints near the grid edge read a valid mask cell.
                if (reserved[Mathf.Clamp(x + dx, 0, VoxelWorld.Size - 1), Mathf.Clamp(z + dz, 0, VoxelWorld.Size - 1)]) return false;
                for (int hgt = 1; hgt < 8; hgt++)
                {
                    B b = w.Get(x + dx, y + hgt, z + dz);
                    if (b == B.Air || b == B.TallGrass || b == B.Poppy || b == B.Dandelion) continue;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Places a leaf only over air or those three small plants. Leaves therefore never replace
        /// logs, other trees' leaves or buildings.
        /// </summary>
        private void Leaf(int x, int y, int z, B leaves)
        {
            B b = w.Get(x, y, z);
            if (b == B.Air || b == B.TallGrass || b == B.Poppy || b == B.Dandelion) w.Set(x, y, z, leaves);
        }

        /// <summary>
        /// Trunk of the given length, dirt beneath it, then four canopy layers from top - 2 to top
        /// + 1. The lower two layers have radius 2 and the upper two radius 1. Corners are skipped
        /// half the time, and always on the highest layer. The trunk cell is skipped up to top. For
        /// trunk 5 at y, top is y + 4 and the leaves cover y + 2 to y + 5.
        /// </summary>
        private void BlobTree(int x, int y, int z, int trunk, B log, B leaves)
        {
            for (int i = 0; i < trunk; i++) w.Set(x, y + i, z, log);
            w.Set(x, y - 1, z, B.Dirt);

            int top = y + trunk - 1;
            for (int ly = top - 2; ly <= top + 1; ly++)
            {
                int r = ly <= top - 1 ? 2 : 1;
                for (int dx = -r; dx <= r; dx++)
                for (int dz = -r; dz <= r; dz++)
                {
                    // When ly == top + 1, the random draw is not made, which changes how many
                    // draws each tree uses.
                    if (Math.Abs(dx) == r && Math.Abs(dz) == r && (ly == top + 1 || rnd.NextDouble() < 0.5)) continue;
                    if (dx == 0 && dz == 0 && ly <= top) continue;
                    Leaf(x + dx, ly, z + dz, leaves);
                }
            }
        }
        /// <summary>
        /// Next's upper bound is exclusive: oak trunks are 4 to 6 blocks, birch 5 to 7.
        /// </summary>
        private void OakTree(int x, int y, int z) => BlobTree(x, y, z, rnd.Next(4, 7), B.OakLog, B.OakLeaves);
        private void BirchTree(int x, int y, int z) => BlobTree(x, y, z, rnd.Next(5, 8), B.BirchLog, B.BirchLeaves);

        /// <summary>
        /// Trunk of 6 to 9 logs, two leaves stacked above it, then layers from top - 1 down to y +
        /// 2. Each layer is a rounded diamond whose radius swings up and down as it descends.
        /// </summary>
        private void SpruceTree(int x, int y, int z)
        {
            int trunk = rnd.Next(6, 10);
            for (int i = 0; i < trunk; i++) w.Set(x, y + i, z, B.SpruceLog);
            int top = y + trunk;
            Leaf(x, top, z, B.SpruceLeaves);
            Leaf(x, top + 1, z, B.SpruceLeaves);
            int r = 0;
            for (int ly = top - 1; ly >= y + 2; ly--)
            {
                // Tracing from top - 1 downward, r goes 1, 2, 1, 2, 2, 3, 3, 3. Even steps widen
                // by one up to 3. Odd steps narrow by one, at least 1, except that below four
                // layers the +1 cancels the narrowing. For r > 1 the diamond gains one extra ring,
                // so it reaches |dx| + |dz| ≤ r + 1.
                r = (top - ly) % 2 == 0 ? Mathf.Min(r + 1, 3) : Mathf.Max(1, r - 1 + (top - ly > 4 ? 1 : 0));
                for (int dx = -r; dx <= r; dx++)
                for (int dz = -r; dz <= r; dz++)
                    if (Math.Abs(dx) + Math.Abs(dz) <= r + (r > 1 ? 1 : 0))
                        Leaf(x + dx, ly, z + dz, B.SpruceLeaves);
            }
        }

        // ------------------------------------------------------------- structures

        private void Structures()
        {
            // Reserves circles around the ship and dropship, then builds each site. Each builder
            // reserves its own footprint. Later builders overwrite earlier blocks where they
            // overlap, and each one continues the shared random stream.
            Reserve(Ship, 30f);
            Reserve(Dropship, 11f);
            MineEntrance();
            NetherPortal();
            VillageSite();
            Pyramid();
        }

        /// <summary>
        /// Places the chest block and records a standing position at it in Treasures.
        /// </summary>
        private void Chest(int x, int y, int z)
        {
            w.Set(x, y, z, B.Chest);
            w.Treasures.Add(VoxelWorld.StandOn(x, y, z));
        }

        /// <summary>
        /// Marks every block column whose centre offset lies within radius of the site's block. The
        /// test uses the float radius inside a square sized by its ceiling. For radius 30, the
        /// 61×61 square around the centre is tested.
        /// </summary>
        private void Reserve(Vector2 worldCenter, float radius)
        {
            int cx = VoxelWorld.BX(worldCenter.x), cz = VoxelWorld.BZ(worldCenter.y);
            int r = Mathf.CeilToInt(radius);
            for (int x = cx - r; x <= cx + r; x++)
            for (int z = cz - r; z <= cz + r; z++)
                if ((x - cx) * (x - cx) + (z - cz) * (z - cz) <= radius * radius)
                    ReserveCol(x, z);
        }

        /// <summary>
        /// Reserves an inclusive rectangle grown by margin on every side.
        /// </summary>
        private void ReserveRect(int x0, int z0, int x1, int z1, int margin = 2)
        {
            for (int x = x0 - margin; x <= x1 + margin; x++)
            for (int z = z0 - margin; z <= z1 + margin; z++)
                ReserveCol(x, z);
        }

        /// <summary>
        /// Columns outside the grid are ignored, so callers may pass rectangles that cross the
        /// border.
        /// </summary>
        private void ReserveCol(int x, int z)
        {
            if (x < 0 || z < 0 || x >= VoxelWorld.Size || z >= VoxelWorld.Size) return;
            reserved[x, z] = true;
        }

        /// <summary>Registers a torch block with its light and its visual mount point.</summary>
        private void Torch(int x, int y, int z, Vector3Int wall, float range = 9f)
        {
            // Writes no block; it records the block position with its wall direction, plus a warm
            // light. The light sits 0.75 up and 0.1 away from the wall.
            w.Torches.Add((new Vector3Int(x, y, z), wall));
            w.AddLight(x + 0.5f - wall.x * 0.1f, y + 0.75f, z + 0.5f - wall.z * 0.1f,
                       new Color(1f, 0.72f, 0.4f), range, 2.2f);
        }

        /// <summary>Fills columns down to terrain with a material (building foundations).</summary>
        private void Foundation(int x0, int z0, int x1, int z1, int topY, B b)
        {
            // Fills each column from topY downward. topY is always written. Below it, filling
            // stops at the first solid block other than oak leaves, so only the gaps between the
            // structure and the ground are filled.
            for (int x = x0; x <= x1; x++)
            for (int z = z0; z <= z1; z++)
                for (int y = topY; y >= 1; y--)
                {
                    B c = w.Get(x, y, z);
                    if (y < topY && Blocks.IsSolid(c) && c != B.OakLeaves) break;
                    w.Set(x, y, z, b);
                }
        }

        // ------------------------------------------------------------ mine entrance

        private void MineEntrance()
        {
            // Builds a mine mouth going west from MineX at a fixed floor height of 23. The build
            // has a rock shell, a rail, supports with torches, and a rear wall holding a portal, a
            // chest and a crafting table. It also registers the entrance and exit points.
            int mx = VoxelWorld.BX(MineX), mz = VoxelWorld.BZ(MineZ);
            int floor = 23;

            // cliff face + cave mouth opening to the west
            for (int k = 0; k <= 15; k++)
            {
                // k = 0..15 walks from mx + 1 westward, one slice per step, 16 slices in all.
                int x = mx + 1 - k;
                for (int j = -3; j <= 3; j++)
                {
                    int z = mz + j;
                    // The mouth is 5 wide (j = -2..2) and 4 high above the floor. The rest of the
                    // 7-wide, 8-high slice is filled with stone, or cobble at 15%, only where it
                    // is not already solid and only from k = 2. The two outermost slices are left
                    // without that fill.
                    bool inMouth = Math.Abs(j) <= 2;
                    for (int y = floor - 2; y <= floor + 5; y++)
                    {
                        if (inMouth && y >= floor && y <= floor + 3) w.Set(x, y, z, B.Air);
                        else if (k >= 2 && !Blocks.IsSolid(w.Get(x, y, z)))
                            w.Set(x, y, z, rnd.NextDouble() < 0.15 ? B.Cobble : B.Stone);
                    }
                    // The mouth floor is gravel (30%) or cobble, so the walkway is solid even over
                    // carved ground.
                    if (inMouth) w.Set(x, floor - 1, z, rnd.NextDouble() < 0.3 ? B.Gravel : B.Cobble);
                }
                if (k >= 1) w.Set(x, floor, mz, B.Rail);                 // rails go into the mine
                // Supports stand at k = 1, 4, 7, 10 and 13, each with log posts and a plank beam.
                // Torch pairs go on the slices where k % 6 == 1, which are k = 1, 7 and 13.
                if (k >= 1 && k % 3 == 1)                                  // wooden supports + torches
                {
                    for (int y = floor; y <= floor + 2; y++) { w.Set(x, y, mz - 2, B.OakLog); w.Set(x, y, mz + 2, B.OakLog); }
                    for (int j = -2; j <= 2; j++) w.Set(x, floor + 3, mz + j, B.OakPlanks);
                    if (k % 6 == 1)
                    {
                        Torch(x, floor + 1, mz - 1, Vector3Int.back, 9f);
                        Torch(x, floor + 1, mz + 1, Vector3Int.forward, 9f);
                    }
                }
                else if (k >= 2 && rnd.NextDouble() < 0.35)
                    w.Set(x, floor + 3, mz + (rnd.NextDouble() < 0.5 ? -2 : 2), B.Cobble);
            }

            // rear wall of the mine with the entrance portal and a chest
            int wx = mx - 15;
            // Rear wall 5 wide and 4 high: stone bricks in the middle three columns up to floor +
            // 2, mossy bricks around them.
            for (int j = -2; j <= 2; j++)
            for (int y = floor; y <= floor + 3; y++)
                w.Set(wx, y, mz + j, Math.Abs(j) <= 1 && y <= floor + 2 ? B.StoneBricks : B.MossyStoneBricks);
            w.Set(wx, floor, mz, B.Portal); w.Set(wx, floor + 1, mz, B.Portal);       // the portal in the wall
            Chest(wx + 1, floor, mz - 2);
            w.Set(wx + 1, floor, mz + 2, B.CraftingTable);
            Torch(wx + 1, floor + 2, mz - 1, Vector3Int.left, 9f);
            Torch(wx + 1, floor + 2, mz + 1, Vector3Int.left, 9f);
            w.Set(mx - 7, floor, mz + 1, B.Lever);
            w.Set(mx - 7, floor, mz - 1, B.Button);
            Torch(mx + 1, floor + 2, mz - 3, Vector3Int.forward, 9f);
            Torch(mx + 1, floor + 2, mz + 3, Vector3Int.back, 9f);

            // Reserves the whole mine plus a stretch east of the mouth, so no trees grow in or in
            // front of it.
            ReserveRect(wx - 2, mz - 4, mx + 12, mz + 4, 2);
            // The entrance point sits just off the rear wall's face and looks west into it
            // (Vector3.left). The exit point is 1.5 blocks further out and looks east, back along
            // the mine.
            w.Points["main_entrance"] = VoxelWorld.ToWorld(wx + 1.02f, floor + 1, mz + 0.5f);
            w.Rotations["main_entrance"] = Quaternion.LookRotation(Vector3.left);
            w.Points["main_entrance_exit"] = VoxelWorld.ToWorld(wx + 2.5f, floor + 0.05f, mz + 0.5f);
            w.Rotations["main_entrance_exit"] = Quaternion.LookRotation(Vector3.right);
            w.Points["mine_mouth"] = VoxelWorld.ToWorld(mx + 9.5f, floor + 0.2f, mz + 0.5f);
            w.Points["mine_mouth_look"] = VoxelWorld.ToWorld(mx - 2f, floor + 2f, mz + 0.5f);
        }

        // -------------------------------------------------------- nether portal

        private void NetherPortal()
        {
            // Builds the nether portal at a fixed floor height of 26. The frame lies in the plane
            // x = cx, spanning dz = -2..1 and five rows. This leaves a 2-wide, 3-tall portal
            // inside, and each frame block has an 18% chance of being crying obsidian.
            int cx = VoxelWorld.BX(PortalSite.x), cz = VoxelWorld.BZ(PortalSite.y);
            int floor = 26;
            // obsidian frame around a 2-wide x 3-tall portal, facing along the X axis
            for (int dz = -2; dz <= 1; dz++)
            for (int y = floor; y <= floor + 4; y++)
            {
                bool edge = dz == -2 || dz == 1 || y == floor || y == floor + 4;
                w.Set(cx, y, cz + dz, edge ? (rnd.NextDouble() < 0.18 ? B.CryingObsidian : B.Obsidian) : B.Portal);
            }
            // Fills the gap under the frame down to the ground with netherrack.
            Foundation(cx, cz - 2, cx, cz + 1, floor - 1, B.Netherrack);

            // burning netherrack around, a gold block, a chest and an enchanting table
            int[,] burning = { { -2, -3 }, { 1, -4 }, { 2, 3 }, { -1, 3 }, { 3, -1 } };
            // Each listed offset gets one netherrack block on its terrain top. Even indices (0, 2,
            // 4) also get fire above, so three of the five burn.
            for (int i = 0; i < burning.GetLength(0); i++)
            {
                int x = cx + burning[i, 0], z = cz + burning[i, 1];
                int y = w.TopSolid(x, z, true) + 1;
                w.Set(x, y, z, B.Netherrack);
                if (i % 2 == 0) w.Set(x, y + 1, z, B.Fire);
            }
            w.Set(cx + 2, floor + 1, cz - 2, B.GoldBlock);
            Chest(cx + 2, floor + 1, cz + 2);
            w.Set(cx - 3, floor + 1, cz + 3, B.EnchantingTable);
            // A 2×2 lava pit at floor level with magma under it and air cleared above it.
            for (int x = cx + 2; x <= cx + 3; x++)                     // lava pit
                for (int z = cz - 5; z <= cz - 4; z++)
                {
                    w.Set(x, floor, z, B.Lava); w.Set(x, floor - 1, z, B.Magma); w.Set(x, floor + 1, z, B.Air);
                }
            w.LavaZones.Add(new Bounds(VoxelWorld.ToWorld(cx + 3f, floor + 0.6f, cz - 4f), new Vector3(2.2f, 1.4f, 2.2f)));
            w.AddLight(cx + 3f, floor + 1.5f, cz - 4f, new Color(1f, 0.5f, 0.1f), 8f, 3f);
            w.AddLight(cx - 1.2f, floor + 2.5f, cz, new Color(0.65f, 0.25f, 1f), 12f, 5f);   // portal glow
            w.AddLight(cx + 2.2f, floor + 2.5f, cz, new Color(0.65f, 0.25f, 1f), 9f, 3f);

            // Reserves the site with its lava pit, chest and table plus a two-column margin.
            ReserveRect(cx - 5, cz - 6, cx + 5, cz + 5, 2);
            // players arrive on the portal plane, two steps off the frame, facing the world
            w.Points["fire_exit"] = VoxelWorld.ToWorld(cx + 0.5f, floor + 2.5f, cz);
            // Arrivals face +X, out of the portal plane. The exit point two blocks west of the
            // frame faces -X.
            w.Rotations["fire_exit"] = Quaternion.LookRotation(Vector3.right);
            w.Points["fire_exit_exit"] = VoxelWorld.ToWorld(cx - 2f, floor + 1.05f, cz);
            w.Rotations["fire_exit_exit"] = Quaternion.LookRotation(Vector3.left);
            w.Points["portal_view"] = VoxelWorld.ToWorld(cx - 9f, floor + 1.2f, cz + 2f);
            w.Points["portal_look"] = VoxelWorld.ToWorld(cx + 0.5f, floor + 2.5f, cz);
        }

        // ---------------------------------------------------------------- village

        private void VillageSite()
        {
            // Lays out the village around its centre at a fixed floor height of 22. The whole
            // 61×61 area is reserved first, without a margin. Then come the crossing streets, the
            // well, the houses and special buildings, the farms, the golem, the lamps and the item
            // frames, in that order. Later pieces can overwrite earlier ones where they overlap.
            int cx = VoxelWorld.BX(Village.x), cz = VoxelWorld.BZ(Village.y);
            int F = 22;
            ReserveRect(cx - 30, cz - 30, cx + 30, cz + 30, 0);

            // two streets crossing at the well
            for (int x = -28; x <= 28; x++)
                for (int dz = -1; dz <= 1; dz++)
                {
                    // Both streets share the three-wide cross at the centre, which is built over
                    // by the well afterwards.
                    PathAt(cx + x, cz + dz);                    // east-west street
                    PathAt(cx + dz, cz + x);                    // north-south street
                }

            // central well
            Well(cx, cz, F);

            // oak houses along the main street
            House(cx + 4, cz + 4, 5, 5, 3, Vector3Int.back, B.OakPlanks, B.OakPlanks);
            House(cx - 11, cz + 4, 7, 6, 3, Vector3Int.back, B.OakPlanks, B.Bricks);       // the one with the chest
            House(cx - 20, cz + 4, 5, 5, 3, Vector3Int.back, B.Cobble, B.OakPlanks);

            // the library, facing the street
            Library(cx + 5, cz - 12, F);
            // the smithy
            Smithy(cx - 13, cz - 11, F);

            // the church, a stone tower you cannot miss
            Church(cx + 14, cz + 4, F);
            // a little birch house
            House(cx + 14, cz - 11, 5, 6, 3, Vector3Int.forward, B.BirchPlanks, B.OakPlanks);

            // farms at the corners
            Farm(cx - 25, cz - 24, F);
            // Farms are 11×11 with their border, so these corner positions keep them clear of the
            // streets and houses.
            Farm(cx + 21, cz - 24, F);
            Farm(cx - 9, cz - 26, F);

            // guardian golem
            IronGolem(cx + 3, cz - 4, F);

            // lanterns
            Lamp(cx + 3, cz + 3, F);
            // Six lamps along the streets, each standing on whichever is higher, the terrain or
            // the village floor.
            Lamp(cx - 3, cz - 3, F);
            Lamp(cx + 14, cz + 2, F);
            Lamp(cx - 14, cz - 2, F);
            Lamp(cx - 2, cz + 16, F);
            Lamp(cx + 2, cz - 18, F);

            // item frames here and there
            foreach (var (fx, fz) in new[] { (cx - 15, cz - 17), (cx - 14, cz - 17), (cx - 15, cz - 16),
                                             (cx + 19, cz + 14), (cx + 20, cz + 14) })
                w.Set(fx, F + 1, fz, B.ItemFrame);
            // A second frame stacked on the first at (cx - 15, cz - 17).
            w.Set(cx - 15, F + 2, cz - 17, B.ItemFrame);

            // StandOn is used for points where a player stands, ToWorld for look targets.
            w.Points["village"] = VoxelWorld.StandOn(cx + 7, F, cz + 2);
            w.Points["village_look"] = VoxelWorld.ToWorld(cx - 6, F + 3, cz + 6);
            w.Points["village_view"] = VoxelWorld.StandOn(cx + 1, F, cz + 26);
        }

        /// <summary>
        /// Turns the top solid block into a path when it is natural ground (grass, dirt, snowy
        /// grass, sand, gravel, snow or netherrack). It removes any cross-rendered plant above and
        /// reserves the column even when the block kept its type. A column with no solid block is
        /// left untouched and unreserved.
        /// </summary>
        private void PathAt(int x, int z)
        {
            int y = w.TopSolid(x, z, true);
            if (y < 0) return;
            B s = w.Get(x, y, z);
            if (s == B.Grass || s == B.Dirt || s == B.SnowyGrass || s == B.Sand || s == B.Gravel || s == B.Snow || s == B.Netherrack)
                w.Set(x, y, z, B.Path);
            if (Blocks.Kind(w.Get(x, y + 1, z)) == RenderKind.Cross) w.Set(x, y + 1, z, B.Air);
            ReserveCol(x, z);
        }

        /// <summary>
        /// Thin wrapper that fills an inclusive box with air.
        /// </summary>
        private void Clear(int x0, int y0, int z0, int x1, int y1, int z1)
        {
            w.Fill(x0, y0, z0, x1, y1, z1, B.Air);
        }

        /// <summary>
        /// Clears the space above, builds a 5×5 cobble shell from F - 2 to F + 1, then fills its
        /// 3×3 core with water. The order matters because the water overwrites the cobble core. Log
        /// posts stand on the four corners, with a cobble roof at F + 4 and a fence on top.
        /// </summary>
        private void Well(int vx, int vz, int F)
        {
            Clear(vx - 2, F + 1, vz - 2, vx + 2, F + 6, vz + 2);
            w.Fill(vx - 2, F - 2, vz - 2, vx + 2, F + 1, vz + 2, B.Cobble);
            w.Fill(vx - 1, F - 2, vz - 1, vx + 1, F + 1, vz + 1, B.Water);
            // Registers the basin's volume in WaterZones, centred on the well.
            w.WaterZones.Add(new Bounds(VoxelWorld.ToWorld(vx + 0.5f, F, vz + 0.5f), new Vector3(3f, 3.75f, 3f)));
            foreach (var (px, pz) in new[] { (vx - 2, vz - 2), (vx + 2, vz - 2), (vx - 2, vz + 2), (vx + 2, vz + 2) })
                for (int y = F + 2; y <= F + 3; y++) w.Set(px, y, pz, B.OakLog);
            w.Fill(vx - 2, F + 4, vz - 2, vx + 2, F + 4, vz + 2, B.Cobble);
            w.Set(vx, F + 5, vz, B.OakFence);
        }

        /// <summary>
        /// Two logs topped by a torch block, with a light just above the torch.
        /// </summary>
        private void Lamp(int x, int z, int F)
        {
            int top = Mathf.Max(w.TopSolid(x, z, true), F) + 1;
            w.Set(x, top, z, B.OakLog);
            w.Set(x, top + 1, z, B.OakLog);
            w.Set(x, top + 2, z, B.Torch);
            w.AddLight(x + 0.5f, top + 2.5f, z + 0.5f, new Color(1f, 0.85f, 0.55f), 13f, 3.5f);
        }

        /// <summary>
        /// Iron blocks form a T of body and arms, topped by a pumpkin head one block above F, with
        /// its 3×3 footprint plus one reserved.
        /// </summary>
        private void IronGolem(int x, int z, int F)
        {
            int y = F + 1;
            w.Set(x, y, z, B.IronBlock);
            w.Set(x, y + 1, z, B.IronBlock);
            w.Set(x - 1, y + 1, z, B.IronBlock);
            w.Set(x + 1, y + 1, z, B.IronBlock);
            w.Set(x, y + 2, z, B.Pumpkin);        // the head
            ReserveRect(x - 1, z - 1, x + 1, z + 1, 1);
        }

        /// <summary>
        /// Builds a rectangular house at floor H0 + 1, whatever F the caller uses. The build clears
        /// the volume, lays a cobble foundation and plank floor, raises walls with log corners and
        /// glass windows, cuts a two-high door on doorSide with a torch and path outside, adds a
        /// pitched roof, furniture and a ceiling torch, and reserves the footprint.
        /// </summary>
        private void House(int x0, int z0, int wdt, int dep, int wallH, Vector3Int doorSide, B wall, B roof)
        {
            int F = H0 + 1;
            int x1 = x0 + wdt - 1, z1 = z0 + dep - 1;
            // Clears one block around the walls and six blocks above them, so terrain or trees do
            // not cut into the roof.
            Clear(x0 - 1, F + 1, z0 - 1, x1 + 1, F + wallH + 6, z1 + 1);
            Foundation(x0, z0, x1, z1, F, B.Cobble);
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                {
                    // corner is true on the x0 and x1 walls and wallz on the z0 and z1 walls. Both
                    // true marks a real corner, and neither marks an interior floor cell.
                    bool corner = x == x0 || x == x1, wallz = z == z0 || z == z1;
                    if (!corner && !wallz) { w.Set(x, F, z, B.OakPlanks); continue; }   // floor
                    for (int y = F + 1; y <= F + wallH; y++)
                    {
                        // Real corners are logs. The bottom course is cobble unless the walls are
                        // already cobble.
                        B b = corner && wallz ? B.OakLog : (y == F + 1 && wall != B.Cobble ? B.Cobble : wall);
                        // Windows sit in the second course at even offsets along each wall. For a
                        // 5-wide wall, offsets 0 and 4 are corners and offset 2 becomes glass.
                        bool winSpot = !(corner && wallz) && y == F + 2 && ((corner ? z - z0 : x - x0) % 2 == 0);
                        w.Set(x, y, z, winSpot ? B.Glass : b);
                    }
                }
            // door
            int mx = (x0 + x1) / 2, mz = (z0 + z1) / 2;
            // The door sits in the middle of the wall named by doorSide. For example, back puts it
            // at z0 in column mx.
            int doorX = doorSide == Vector3Int.right ? x1 : (doorSide == Vector3Int.left ? x0 : mx);
            int doorZ = doorSide == Vector3Int.forward ? z1 : (doorSide == Vector3Int.back ? z0 : mz);
            w.Set(doorX, F + 1, doorZ, B.Air);
            w.Set(doorX, F + 2, doorZ, B.Air);
            // The torch hangs outside the door with its wall direction pointing back at the house,
            // and two path blocks lead out from it.
            Torch(doorX + doorSide.x, F + 2, doorZ + doorSide.z, -doorSide, 7f);
            PathAt(doorX + doorSide.x, doorZ + doorSide.z);
            PathAt(doorX + doorSide.x * 2, doorZ + doorSide.z * 2);
            // roof : pitched in the long direction
            bool alongX = wdt >= dep;
            int span = alongX ? dep : wdt;
            for (int s = 0; s <= span / 2 + 1; s++)
            {
                int y = F + wallH + 1 + s;
                int a0 = (alongX ? z0 : x0) - 1 + s, a1 = (alongX ? z1 : x1) + 1 - s;
                // Even spans cross before the loop ends. The break keeps inverted ranges from
                // being drawn.
                if (a0 > a1) break;
                for (int t = (alongX ? x0 : z0) - 1; t <= (alongX ? x1 : z1) + 1; t++)
                    for (int a = a0; a <= a1; a++)
                    {
                        bool eave = a == a0 || a == a1, gable = alongX ? (t == x0 || t == x1) : (t == z0 || t == z1);
                        int px = alongX ? t : a, pz = alongX ? a : t;
                        if (eave) w.Set(px, y, pz, a0 == a1 ? B.OakLog : roof);
                        else if (gable) w.Set(px, y, pz, wall == B.Cobble ? B.OakPlanks : wall);
                    }
            }
            // furniture
            int ix = x0 + 1, iz = z0 + 1;
            // Furniture goes to the side away from the door: with a back door, the table and bed
            // sit near z1; otherwise near z0. Only houses 7 or more wide get a chest and furnace.
            if (doorSide == Vector3Int.back) iz = z1 - 1;
            w.Set(ix, F + 1, iz, B.CraftingTable);
            w.Set(x1 - 1, F + 1, doorSide == Vector3Int.back ? z1 - 1 : z0 + 1, B.Bed);
            w.Set(x1 - 1, F + 1, doorSide == Vector3Int.back ? z1 - 2 : z0 + 2, B.Barrel);
            if (wdt >= 7) Chest(ix + 1, F + 1, iz);
            if (wdt >= 7) w.Set(ix + 2, F + 1, iz, B.Furnace);
            // A ceiling torch on the top wall course, hung from the wall across from the door.
            Torch(mx, F + wallH, doorSide == Vector3Int.back ? z1 - 1 : z0 + 1,
                  doorSide == Vector3Int.back ? Vector3Int.forward : Vector3Int.back, 7f);
            // Reserves the house plus two columns around it, on top of any reservation a caller
            // already made.
            ReserveRect(x0, z0, x1, z1, 2);
        }

        /// <summary>
        /// A 7×7 house with 4-high walls and a door on the z1 side, so its furniture lines the z0 +
        /// 1 row. Bookshelves fill that row up to three high wherever the house left air.
        /// </summary>
        private void Library(int x0, int z0, int F)
        {
            House(x0, z0, 7, 7, 4, Vector3Int.forward, B.OakPlanks, B.Cobble);
            // bookshelves lining the interior wall, none on the chest, whose top holds its treasure
            for (int x = x0 + 1; x <= x0 + 5; x++)
                for (int y = F + 1; y <= F + 3; y++)
                    if (w.Get(x, y, z0 + 1) == B.Air && w.Get(x, y - 1, z0 + 1) != B.Chest) w.Set(x, y, z0 + 1, B.Bookshelf);
            // A second crafting table in the middle of the room, in addition to the one House
            // placed.
            w.Set(x0 + 3, F + 1, z0 + 3, B.CraftingTable);
        }

        /// <summary>
        /// A cobble house, plus a separate forge block 3 wide and 4 deep placed just east of the
        /// house's cleared margin. The forge holds two lava cells and has furnaces and a chest on
        /// its back row.
        /// </summary>
        private void Smithy(int x0, int z0, int F)
        {
            House(x0, z0, 7, 6, 3, Vector3Int.forward, B.Cobble, B.Cobble);
            int fx = x0 + 8, fz = z0 + 1;
            Clear(fx, F + 1, fz, fx + 2, F + 4, fz + 3);
            w.Fill(fx, F, fz, fx + 2, F + 1, fz + 3, B.Cobble);
            // The lava sits one block down inside the forge block, with cobble around it.
            // LavaZones and the light mark it for other code.
            w.Set(fx + 1, F + 1, fz + 1, B.Lava);
            w.Set(fx + 1, F + 1, fz + 2, B.Lava);
            w.LavaZones.Add(new Bounds(VoxelWorld.ToWorld(fx + 1.5f, F + 1.5f, fz + 2), new Vector3(1.2f, 1.2f, 2.2f)));
            w.AddLight(fx + 1.5f, F + 2.6f, fz + 2, new Color(1f, 0.5f, 0.1f), 9f, 3f);
            w.Set(fx, F + 2, fz + 3, B.Furnace);
            w.Set(fx + 2, F + 2, fz + 3, B.Furnace);
            Chest(fx + 1, F + 2, fz + 3);
            ReserveRect(fx, fz, fx + 2, fz + 3, 2);
        }

        /// <summary>
        /// A 5×9 cobble house with a square tower over its last rows; the tower reaches one block
        /// past the house's far wall. The tower is hollowed above F + 4, has windows at F + 8 and F
        /// + 9, and is capped with stone bricks, a fence, a gold block and a torch.
        /// </summary>
        private void Church(int x0, int z0, int F)
        {
            House(x0, z0, 5, 9, 4, Vector3Int.back, B.Cobble, B.Cobble);
            int tx = x0, tz = z0 + 6;
            // stone tower rising above the roof, glass windows near the top
            for (int y = F + 1; y <= F + 11; y++)
                for (int x = tx; x <= tx + 4; x++)
                    for (int z = tz; z <= tz + 3; z++)
                    {
                        bool edge = x == tx || x == tx + 4 || z == tz || z == tz + 3;
                        // The interior is kept solid up to F + 4, which covers the house's wall
                        // height, and opened above.
                        if (!edge) { if (y > F + 4) w.Set(x, y, z, B.Air); continue; }
                        // Window cells are the middle column of the tz and tz + 3 faces and the
                        // two middle cells of the x faces. The last condition keeps the tower's
                        // corner columns solid.
                        bool window = y >= F + 8 && y <= F + 9 &&
                                      (x == tx + 2 || z == tz + 1 || z == tz + 2) &&
                                      (x == tx || x == tx + 4 ? z != tz && z != tz + 3 : true);
                        w.Set(x, y, z, window ? B.Glass : B.Cobble);
                    }
            w.Fill(tx, F + 12, tz, tx + 4, F + 12, tz + 3, B.StoneBricks);
            w.Set(tx + 2, F + 13, tz + 1, B.OakFence);
            w.Set(tx + 2, F + 14, tz + 1, B.GoldBlock);
            w.Set(tx + 2, F + 10, tz + 1, B.Torch);
            w.AddLight(tx + 2.5f, F + 9.5f, tz + 2f, new Color(1f, 0.85f, 0.55f), 16f, 3f);   // beacon at the top
        }

        /// <summary>
        /// An 11×11 plot at the village floor: a log border, a water channel down column x0 + 4
        /// with dirt under it, and farmland elsewhere. Wheat grows on the farmland except where (x
        /// + z) % 7 == 0, which leaves scattered gaps.
        /// </summary>
        private void Farm(int x0, int z0, int F)
        {
            Clear(x0 - 1, F + 1, z0 - 1, x0 + 9, F + 3, z0 + 9);
            for (int x = x0 - 1; x <= x0 + 9; x++)
                for (int z = z0 - 1; z <= z0 + 9; z++)
                {
                    if (x == x0 - 1 || x == x0 + 9 || z == z0 - 1 || z == z0 + 9) w.Set(x, F, z, B.OakLog);
                    else if (x == x0 + 4) { w.Set(x, F, z, B.Water); w.Set(x, F - 1, z, B.Dirt); }
                    else { w.Set(x, F, z, B.Farmland); w.Set(x, F + 1, z, (x + z) % 7 == 0 ? B.Air : B.Wheat); }
                }
            // Registers the channel's volume in WaterZones, 1 wide and 9 long.
            w.WaterZones.Add(new Bounds(VoxelWorld.ToWorld(x0 + 4.5f, F + 0.4f, z0 + 4.5f), new Vector3(1f, 0.8f, 9f)));
            ReserveRect(x0 - 1, z0 - 1, x0 + 9, z0 + 9, 1);
        }

        // --------------------------------------------------------------- pyramid

        private void Pyramid()
        {
            // Builds a stepped sandstone pyramid 21 blocks wide at a fixed floor height of 22. Its
            // foundation reaches down to the dunes. Inside are a chamber with a patterned floor, a
            // TNT block under the floor, chests, torches, and a corridor out through the +Z face.
            int cx = VoxelWorld.BX(Desert.x), cz = VoxelWorld.BZ(Desert.y);
            int floor = 22;      // entrance level, flat dunes
            int B0 = 10;        // half-width of the base
            Foundation(cx - B0, cz - B0, cx + B0, cz + B0, floor, B.Sandstone);
            for (int h = 0; h <= B0; h++)
            {
                int r = B0 - h, y = floor + h;
                for (int x = cx - r; x <= cx + r; x++)
                    for (int z = cz - r; z <= cz + r; z++)
                    {
                        bool edge = Math.Max(Math.Abs(x - cx), Math.Abs(z - cz)) == r;
                        B b = B.Sandstone;
                        // The h = 3 course alternates terracottas, blue where (x + z) % 4 == 0.
                        // The courses directly above and below are chiseled sandstone.
                        if (edge && h == 3) b = (x + z) % 4 == 0 ? B.TerracottaBlue : B.TerracottaOrange;
                        else if (edge && (h == 2 || h == 4)) b = B.ChiseledSandstone;
                        w.Set(x, y, z, b);
                    }
                // Clears air above the whole layer. The next, smaller layer then overwrites the
                // middle, leaving a one-block open ledge around each step.
                for (int x = cx - r; x <= cx + r; x++)
                    for (int z = cz - r; z <= cz + r; z++)
                        w.Set(x, y + 1, z, B.Air);
            }
            // gold capstone
            w.Set(cx, floor + B0 + 1, cz, B.GoldBlock);

            // the inner chamber with its patterned floor
            Clear(cx - 5, floor + 1, cz - 5, cx + 5, floor + 3, cz + 5);
            // Floor star: a blue centre, an orange diamond within distance 2, and orange arms out
            // to distance 4 along the axes.
            for (int x = cx - 5; x <= cx + 5; x++)
                for (int z = cz - 5; z <= cz + 5; z++)
                {
                    int ax = Math.Abs(x - cx), az = Math.Abs(z - cz);
                    B b = B.Sandstone;
                    if (ax == 0 && az == 0) b = B.TerracottaBlue;
                    else if (ax + az <= 2) b = B.TerracottaOrange;
                    else if ((ax == 0 || az == 0) && ax + az <= 4) b = B.TerracottaOrange;
                    w.Set(x, floor, z, b);
                }
            // TNT trap under the star, three chests around the room
            w.Fill(cx - 1, floor - 4, cz - 1, cx + 1, floor - 3, cz + 1, B.Tnt);
            // Chests against the west, east and -Z walls, each with air kept above.
            foreach (var (xx, zz) in new[] { (cx - 5, cz), (cx + 5, cz), (cx, cz - 5) })
            {
                Chest(xx, floor + 1, zz);
                w.Set(xx, floor + 2, zz, B.Air);
            }
            w.Set(cx - 4, floor + 1, cz - 4, B.GoldBlock);
            w.Set(cx + 4, floor + 1, cz - 4, B.DiamondBlock);
            // Torches are only registered here; their lights go on the chamber's east and west
            // walls near the corners.
            Torch(cx - 5, floor + 3, cz + 4, Vector3Int.left, 9f);
            Torch(cx + 5, floor + 3, cz + 4, Vector3Int.right, 9f);
            Torch(cx - 5, floor + 3, cz - 4, Vector3Int.left, 9f);
            Torch(cx + 5, floor + 3, cz - 4, Vector3Int.right, 9f);

            // the corridor out through the north face
            for (int z = cz + 5; z <= cz + B0 + 1; z++)
            {
                // The corridor is 3 wide and 3 high from the chamber edge to one block past the
                // outer face, with a sandstone floor.
                Clear(cx - 1, floor + 1, z, cx + 1, floor + 3, z);
                w.Set(cx - 1, floor, z, B.Sandstone);
                w.Set(cx, floor, z, B.Sandstone);
                w.Set(cx + 1, floor, z, B.Sandstone);
            }
            // A chiseled sandstone lintel across the corridor's opening in the face.
            w.Fill(cx - 2, floor + 4, cz + B0, cx + 2, floor + 4, cz + B0, B.ChiseledSandstone);

            // Reserves the pyramid plus three columns around it.
            ReserveRect(cx - B0, cz - B0, cx + B0, cz + B0, 3);
            // The view point stands on the terrain 14 blocks out from the corridor face, looking
            // back at it.
            w.Points["pyramid_view"] = VoxelWorld.StandOn(cx + 4, w.TopSolid(cx + 4, cz + B0 + 14, true), cz + B0 + 14);
            w.Points["pyramid_look"] = VoxelWorld.ToWorld(cx, floor + 5, cz);
            w.Points["pyramid_inside"] = VoxelWorld.StandOn(cx + 3, floor, cz + 4);
            w.Points["pyramid_inside_look"] = VoxelWorld.ToWorld(cx - 2, floor + 1, cz - 3);
        }

        // ------------------------------------------------------------------ roads

        private void Paths()
        {
            // wandering dirt roads between the sites (they give the world a feeling of travel)
            Road(new Vector2(-12f, -6f), new Vector2(-28f, 10f), new Vector2(-46f, 28f), new Vector2(-59f, 32.5f));          // ship → mine
            // Each road is a polyline in world coordinates from near the ship to a site. The
            // endpoints are offsets from the site constants, so they follow those positions.
            Road(new Vector2(-8f, -28f), new Vector2(-24f, -48f), new Vector2(-42f, -62f), new Vector2(Village.x + 0.5f, Village.y + 28f)); // ship → village
            Road(new Vector2(20f, -22f), new Vector2(46f, -34f), new Vector2(76f, -50f), new Vector2(PortalSite.x - 5f, PortalSite.y + 0.5f)); // ship → portal
            Road(new Vector2(8f, -32f), new Vector2(24f, -62f), new Vector2(42f, -86f), new Vector2(Desert.x + 0.5f, Desert.y + 12f));          // ship → pyramid
            // The lake road has only three points and ends at the lakeside.
            Road(new Vector2(22f, 0f), new Vector2(40f, 18f), new Vector2(52f, 30f));                                                           // ship → lake
        }

        /// <summary>
        /// Walks each segment in 0.4-block steps. Each sample is shifted sideways by up to ±1.25
        /// blocks of noise to make the road wander; the noise input grows by 3 per segment. At each
        /// step five samples across (-1.3, -0.7, -0.1, 0.5, 1.1) are paved, giving a band about 2.4
        /// blocks wide.
        /// </summary>
        private void Road(params Vector2[] pts)
        {
            for (int s = 0; s < pts.Length - 1; s++)
            {
                Vector2 a = pts[s], b = pts[s + 1];
                float len = Vector2.Distance(a, b);
                Vector2 dirVec = (b - a) / len;
                Vector2 perp = new Vector2(-dirVec.y, dirVec.x);
                for (float t = 0; t <= len; t += 0.4f)
                {
                    Vector2 c = a + dirVec * t + perp * ((P(t / 9f + s * 3f, 7f) - 0.5f) * 2.5f);
                    for (float o = -1.3f; o <= 1.3f; o += 0.6f)
                    {
                        Vector2 q = c + perp * o;
                        int x = VoxelWorld.BX(q.x), z = VoxelWorld.BZ(q.y);
                        int y0 = w.TopSolid(x, z, true);
                        if (y0 < 0) continue;
                        // Wherever the road meets water or ground below Sea, a plank is placed at
                        // the fixed height 20 and the column is reserved.
                        if (w.Get(x, y0 + 1, z) == B.Water || w.Get(x, y0, z) == B.Water || y0 < Sea)
                        {                                     // keep bridges on the deck level
                            w.Set(x, 20, z, B.OakPlanks);
                            ReserveCol(x, z);
                            continue;
                        }
                        // On land the top block becomes a path, and the four neighbouring columns
                        // are reserved as well, so trees stay off the road's edges.
                        PathAt(x, z);
                        ReserveCol(x + 1, z); ReserveCol(x - 1, z);
                        ReserveCol(x, z + 1); ReserveCol(x, z - 1);
                    }
                }
            }
        }
    }
}
