/*
 * Each test loads the plug-in first and resets the engine afterwards, and xUnit builds a new
 * instance for every test, so each one starts from a fresh load. The tests check item icons and
 * prefabs, the mesh and material on spawned items, the vertex and index counts from the box and
 * sprite-extrusion builders, and the parts of a spawned creeper's model.
 */
using System;
using System.Linq;
using MinecraftMoon.Items;
using MinecraftMoon.World;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace MinecraftMoon.Tests
{
    /// <summary>Issue 4: meshes, materials and item sprites, through the plug-in as loaded.</summary>
    public class MeshTests : IDisposable
    {
        public MeshTests() => PluginHost.Load();

        public void Dispose() => UnityEngine.Engine.Reset();

        [Fact]
        public void EveryItemHasAnIconAndAPrefab()
        {
            // Each of the 13 registered items must carry a 16-pixel-wide icon texture and a spawn
            // prefab, and a failure is labelled with the item's Id.
            Assert.Equal(13, McItems.All.Count);
            Assert.All(McItems.All, d =>
            {
                Assert.True(d.Item.itemIcon != null, d.Id);
                Assert.Equal(16, d.Item.itemIcon.texture.width);
                Assert.True(d.Item.spawnPrefab != null, d.Id);
            });
        }

        [Theory]
        [InlineData("McDiamond")]
        [InlineData("McTnt")]
        public void SpawnedItemShowsAMeshAndAMaterial(string id)
        {
            var item = Object.Instantiate(McItems.Find(id).Item.spawnPrefab);
            // The mesh and material are looked for on the prefab's child named Visual, not on its
            // root.
            var visual = item.transform.Find("Visual");
            Assert.True(visual.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
            Assert.True(visual.GetComponent<MeshRenderer>().sharedMaterial != null);
        }

        [Fact]
        public void MeshesHoldTheAskedGeometry()
        {
            var box = Decorations.Box(Vector3.one, T.Stone, Vector3.zero);
            // A box has six faces of four unshared vertices, so 6 × 4 = 24 vertices, and two
            // triangles per face, so 6 × 2 × 3 = 36 indices; its bounds must equal the asked size.
            Assert.Equal(24, box.vertexCount);
            Assert.Equal(36, box.triangles.Length);
            Assert.True(box.bounds.size == Vector3.one);

            // Front (-Z) and back (+Z) faces: one each per opaque pixel, uv at that pixel's centre.
            var px = Sprites.Diamond();
            var mesh = Sprites.Extrude(px, .4f, "Test");
            var n = mesh.normals;
            var uv = mesh.uv;
            // Pixel i sits at column i % 16 and row i / 16, so pixel 17 has the uv centre (1.5/16,
            // 1.5/16); an alpha of 128 or more counts as opaque.
            var centres = Enumerable.Range(0, 256).Where(i => px[i].a >= 128).Select(i => new Vector2((i % 16 + .5f) / 16, (i / 16 + .5f) / 16)).ToList();
            Assert.Equal(4 * centres.Count, n.Count(v => v == Vector3.back));
            Assert.Equal(4 * centres.Count, n.Count(v => v == Vector3.forward));
            Assert.All(centres, c => Assert.Contains(Enumerable.Range(0, n.Length), i => n[i] == Vector3.back && uv[i] == c));
            // The placeholder fills the square: side faces only round its edge.
            Assert.All(new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down }, d => Assert.Equal(4 * 16, n.Count(v => v == d)));
            // The extrusion depth of .4 must show up as the mesh's x size.
            Assert.Equal(.4f, mesh.bounds.size.x, 4);

            var big = new MeshBuffer();
            // 16400 quads of four vertices each make 65600 vertices, more than 16-bit indices can
            // address, so ToMesh has to pick 32-bit indices.
            for (int i = 0; i < 16400; i++) big.Quad(Vector3.zero, Vector3.up, Vector3.one, Vector3.right, Vector3.back, new Rect(0, 0, 1, 1));
            Assert.Equal(UnityEngine.Rendering.IndexFormat.UInt32, big.ToMesh("Big").indexFormat);
        }

        [Fact]
        public void SpawnedCreeperBuildsItsModel()
        {
            var creeper = Object.Instantiate(Plugin.CreeperType.enemyPrefab);
            UnityEngine.Engine.Step();
            var model = creeper.transform.Find("CreeperModel");
            Assert.True(model != null);
            foreach (var part in new[] { "Body", "Head", "LegFL", "LegFR", "LegBL", "LegBR" })
                Assert.True(model.Find(part).GetComponent<MeshFilter>().sharedMesh.vertexCount == 24, part);
            // The face is one quad drawn on both sides.
            Assert.Equal(8, model.Find("Head").Find("Face").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }
    }
}
