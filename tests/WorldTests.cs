/*
 * Checks that one seed always yields the same blocks using only registered ids, that TopSolid
 * finds a column's height, and that tile UVs count rows from the top.
 */
using System;
using System.Linq;
using MinecraftMoon.World;
using Xunit;

namespace MinecraftMoon.Tests
{
    /// <summary>Issue 3: block and tile names, and the world they build.</summary>
    public class WorldTests
    {
        [Fact]
        public void GenerateIsStableAndUsesOnlyRegisteredBlocks()
        {
            // Generate logs its time through the plug-in's logger.
            PluginHost.Load();
            var a = Generator.Generate(6464).Raw;
            var b = Generator.Generate(6464).Raw;
            Assert.True(a.AsSpan().SequenceEqual(b));

            var used = a.Distinct().ToArray();
            Assert.Contains((byte)B.Air, used);
            // Id 0 is air; any other id must index Blocks.Info and have a render kind other than
            // None.
            Assert.All(used, v => Assert.True(v == 0 || (v < Blocks.Info.Length && Blocks.Info[v].Kind != RenderKind.None), $"block {v} not registered"));
        }

        [Fact]
        public void TopSolidSkipsLeavesAndNonSolidBlocks()
        {
            var w = new VoxelWorld();
            // An empty column yields -1; the leaves up to 25 count only when ignoreLeaves is off,
            // and the tall grass at 26 never counts.
            Assert.Equal(-1, w.TopSolid(5, 5));
            w.Fill(5, 0, 5, 5, 20, 5, B.Dirt);
            w.Fill(5, 21, 5, 5, 25, 5, B.OakLeaves);
            w.Set(5, 26, 5, B.TallGrass);
            Assert.Equal(20, w.TopSolid(5, 5));
            Assert.Equal(25, w.TopSolid(5, 5, ignoreLeaves: false));
        }

        [Fact]
        public void UvOfTileCountsRowsFromTheTop()
        {
            var r = Textures.Uv((T)17);
            Assert.Equal(T.SpruceLogTop, (T)17);
            // Tile 17 is column 1, row 1: x = 1/16 and y = 1 − 2/16 = 0.875, each inset by
            // 0.00125, so the width loses 0.0025.
            Assert.Equal(0.0625f + 0.00125f, r.x, 5);
            Assert.Equal(0.875f + 0.00125f, r.y, 5);
            Assert.Equal(0.0625f - 0.0025f, r.width, 5);
            Assert.Equal(T.TorchFlame, (T)88);
        }
    }
}
