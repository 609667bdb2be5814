/*
 * Stores the block world as a flat byte array and converts between grid and world coordinates.
 * Out-of-range reads return Bedrock below the grid and Air elsewhere, and out-of-range writes are
 * ignored. The public lists and dictionaries hold lights, torches, treasures, liquid zones and
 * named points for other code to read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MinecraftMoon.World
{
    // Monde-grille de blocs.
    // Data est indexé x * SZ * SY + z * SY + y.
    internal class VoxelWorld
    {
        /// <summary>
        /// The grid holds 304 × 96 × 304 blocks. The offsets put the grid centre at world X = Z =
        /// 0.
        /// </summary>
        public const int SX = 304, SY = 96, SZ = 304;
        public const int OX = -152, OZ = -152;
        /// <summary>The grid side (SX equals SZ) and the world's bounds on X and Z.</summary>
        public const int Size = SX;
        public const int Min = OX;
        public const int Max = OX + SX;
        /// <summary>
        /// Equals 21 − 46.75 = −25.75, so block layer 0 starts at world Y −25.75.
        /// </summary>
        public const float OY = H0 - 46.75f;
        public const int H0 = 21, Sea = 19;

        /// <summary>
        /// One byte per block: 304·96·304 = 8,871,936 bytes.
        /// </summary>
        private readonly byte[] data = new byte[SX * SY * SZ];
        public readonly int[,] Height = new int[SX, SZ];
        public readonly List<(Vector3 pos, Color col, float range, float intensity)> Lights = new();
        public readonly List<(Vector3Int pos, Vector3Int dir)> Torches = new();
        public readonly List<Vector3> Treasures = new();
        public readonly List<Bounds> LavaZones = new();
        public readonly List<Bounds> WaterZones = new();
        public readonly Dictionary<string, Vector3> Points = new();
        public readonly Dictionary<string, Quaternion> Rotations = new();

        public byte[] Raw => data;

        /// <summary>
        /// Y changes fastest, so each column is contiguous: (1,2,3) maps to (1·304+3)·96+2 = 29474.
        /// </summary>
        public static int Index(int x, int y, int z) => (x * SZ + z) * SY + y;
        public static bool In(int x, int y, int z) => x >= 0 && y >= 0 && z >= 0 && x < SX && y < SY && z < SZ;

        public B Get(int x, int y, int z)
        {
            // Below the grid reads as Bedrock. Above it, or outside X/Z, reads as Air.
            if (!In(x, y, z)) return y < 0 ? B.Bedrock : B.Air;
            return (B)data[(x * SZ + z) * SY + y];
        }
        public void Set(int x, int y, int z, B b) { if (In(x, y, z)) data[(x * SZ + z) * SY + y] = (byte)b; }
        public B Get(Vector3Int p) => Get(p.x, p.y, p.z);
        public void Set(Vector3Int p, B b) => Set(p.x, p.y, p.z, b);

        /// <summary>
        /// Block (0,0,0) has its corner at world (−152, −25.75, −152).
        /// </summary>
        public static Vector3 ToWorld(float x, float y, float z) => new(x + OX, y + OY, z + OZ);
        public static Vector3 ToWorld(Vector3Int p) => ToWorld(p.x, p.y, p.z);
        public static Vector3 StandOn(int x, int y, int z) => ToWorld(x + .5f, y + 1, z + .5f);
        /// <summary>
        /// These invert ToWorld by flooring: world X −151.3 gives block 0.
        /// </summary>
        public static int BX(float wx) => Mathf.FloorToInt(wx - OX);
        public static int BZ(float wz) => Mathf.FloorToInt(wz - OZ);
        public static int BY(float wy) => Mathf.FloorToInt(wy - OY);

        /// <summary>
        /// Scans each column from the top down and returns the highest solid y, skipping the three
        /// leaf types by default; returns −1 if the column has no solid block.
        /// </summary>
        public int TopSolid(int x, int z, bool ignoreLeaves = true)
        {
            for (int y = SY - 1; y >= 0; y--)
            {
                B b = Get(x, y, z);
                if (!Blocks.IsSolid(b)) continue;
                if (ignoreLeaves && (b == B.OakLeaves || b == B.BirchLeaves || b == B.SpruceLeaves)) continue;
                return y;
            }
            return -1;
        }

        /// <summary>
        /// Fills an inclusive box whose corners may come in any order; cells outside the grid are
        /// skipped by Set.
        /// </summary>
        public void Fill(int x0, int y0, int z0, int x1, int y1, int z1, B b)
        {
            for (int x = Mathf.Min(x0, x1); x <= Mathf.Max(x0, x1); x++)
                for (int y = Mathf.Min(y0, y1); y <= Mathf.Max(y0, y1); y++)
                    for (int z = Mathf.Min(z0, z1); z <= Mathf.Max(z0, z1); z++)
                        Set(x, y, z, b);
        }

        // Positions en coordonnées monde (convertit depuis la grille de blocs).
        public void AddLight(float x, float y, float z, Color c, float range, float intensity)
            => Lights.Add((ToWorld(x, y, z), c, range, intensity));
    }
}
