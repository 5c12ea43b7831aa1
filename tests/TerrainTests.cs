/*
 * Checks terrain generation: a mesh built from a grid of corner terrain ids, a blend noise texture
 * built from Perlin maps, and Perlin maps that are generated, normalised and combined by weight.
 * The mesh and blend tests reseed the engine's shared Random with InitState before each
 * generation, so a second run repeats the same draws. The Perlin test passes its own
 * RandomGenerator seeds instead.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace MobileBase
{
    public class TerrainTests
    {
        [Fact]
        public void TerrainMeshHasFourCornersPerTileWithTheirTerrains()
        {
            // 3 by 3 corner terrains, id = x + 3y, give 2 by 2 tiles.
            var grid = new int[3, 3];
            // For example, i = 5 sets grid[2, 1] = 5.
            for (int i = 0; i < 9; i++)
                grid[i % 3, i / 3] = i;
            Random.InitState(4);
            var mesh = TerrainMeshGenerator.GenerateMeshFromTerrainGrid(grid, 1, new GridPosition(3, 2));
            // 2 by 2 tiles with 4 corners each give 16 vertices.
            Assert.Equal(16, mesh.vertices.Length);
            // Tile (1, 1) starts at vertex 4 * (1 + 1 * 2) and at index 6 * 3.
            Assert.Equal(new[] { new Vector3(1, 0, 1), new Vector3(1, 0, 2), new Vector3(2, 0, 2), new Vector3(2, 0, 1) }, mesh.vertices.Skip(12));
            Assert.Equal(new[] { 12, 13, 14, 14, 15, 12 }, mesh.triangles.Skip(18));
            // 4 tiles, 2 triangles each, 3 indices per triangle: 24.
            Assert.Equal(24, mesh.triangles.Length);
            // Corners top-left, top-right, bottom-right, bottom-left as r, g, b, a.
            Assert.All(mesh.colors.Skip(12), c => Assert.Equal(new Color(0.7f, 0.8f, 0.5f, 0.4f), c));
            // Each vertex's uv2 is its position within the tile, in the same vertex order.
            Assert.Equal(new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right }, mesh.uv2.Skip(12));

            // One texture per tile here: each tile's UVs cover one cell of the 3 by 2 atlas.
            for (int v = 0; v < 16; v += 4)
            {
                // The first vertex of each tile must sit on a cell boundary: x on a multiple of
                // 1/3, y on a multiple of 1/2, to 4 decimal places.
                var corner = mesh.uv[v];
                Assert.Equal(0f, corner.x * 3 % 1, 4);
                Assert.Equal(0f, corner.y * 2 % 1, 4);
                // The vertex two steps on is the opposite corner, one whole cell across.
                Assert.Equal(new Vector2(corner.x + 1 / 3f, corner.y + 0.5f), mesh.uv[v + 2]);
            }
            // Reseeding with the same value must give the same UVs, so the atlas cell each tile
            // gets depends only on the Random draws.
            Random.InitState(4);
            Assert.Equal(mesh.uv, TerrainMeshGenerator.GenerateMeshFromTerrainGrid(grid, 1, new GridPosition(3, 2)).uv);

            // 128 by 128 tiles give 65536 vertices, one more than 16-bit indices reach.
            var large = TerrainMeshGenerator.GenerateMeshFromTerrainGrid(new int[129, 129], 4, new GridPosition(1, 1));
            // A 129 by 129 corner grid makes 128 by 128 tiles, and 4 corners per tile gives 65536
            // vertices.
            Assert.Equal((IndexFormat.UInt16, IndexFormat.UInt32), (mesh.indexFormat, large.indexFormat));
        }

        [Fact]
        public void BlendTextureIsNoiseFadingToHalfAtTheBorders()
        {
            Random.InitState(5);
            var texture = BlendNoiseTextureGenerator.GenerateBlendNoiseTexture(16, 12, 3, 2, 1);
            // The same draws give the four channel maps.
            Random.InitState(5);
            var maps = Enumerable.Range(0, 4).Select(_ => PerlinGenerator.NormalizeMap(16, 12, PerlinGenerator.GeneratePerlinMap(16, 12, 3))).ToArray();
            // An RGBA32 texture keeps 0..1 in steps of 1/255; these pixels stay within 0.5..1.
            void Near(int x, int y, float fallout)
            {
                var c = texture.GetPixel(x, y);
                // Fallout 0 gives exactly 0.5. The tolerance 0.002 covers half of a 1/255 step,
                // about 0.00196.
                var expected = maps.Select(m => m[x, y] * fallout + 0.5f);
                Assert.All(expected.Zip(new[] { c.r, c.g, c.b, c.a }), p => Assert.InRange(p.First - p.Second, -0.002f, 0.002f));
            }

            Assert.Equal((16, 12), (texture.width, texture.height));
            // A quarter in from the side: half the noise; the border: none.
            Near(4, 6, 0.5f);
            // (0, 5) lies on the left edge and (9, 0) on the bottom row.
            Near(0, 5, 0);
            Near(9, 0, 0);
            var quarter = texture.GetPixel(4, 6);
            // Four distinct channel values show that each channel comes from its own map.
            Assert.Equal(4, new[] { quarter.r, quarter.g, quarter.b, quarter.a }.Distinct().Count());
        }

        [Fact]
        public void PerlinMapsFollowTheirGeneratorAndCombineByWeight()
        {
            // The same seed must give the same map, and a different seed a different one.
            var map = PerlinGenerator.GeneratePerlinMap(8, 6, 4, new RandomGenerator(3));
            Assert.Equal(map, PerlinGenerator.GeneratePerlinMap(8, 6, 4, new RandomGenerator(3)));
            Assert.NotEqual(map, PerlinGenerator.GeneratePerlinMap(8, 6, 4, new RandomGenerator(4)));
            Assert.All(map.Cast<float>(), v => Assert.InRange(v, 0, 1));

            var norm = PerlinGenerator.NormalizeMap(8, 6, map);
            var values = map.Cast<float>().ToList();
            Assert.Equal((0f, 1f), (norm.Cast<float>().Min(), norm.Cast<float>().Max()));
            // The normalised value is (v - min) / (max - min), checked here at (7, 5).
            Assert.Equal((map[7, 5] - values.Min()) / (values.Max() - values.Min()), norm[7, 5], 5);

            var maps = new Dictionary<string, float[,]> { ["raw"] = map, ["norm"] = norm };
            // Weights 2 and -1 give 2 * raw - norm in each cell, so a negative weight subtracts
            // its map.
            var mixed = PerlinGenerator.CombineMaps(8, 6, new Dictionary<string, float> { ["raw"] = 2, ["norm"] = -1 }, maps);
            Assert.Equal(2 * map[7, 5] - norm[7, 5], mixed[7, 5], 5);
            Assert.Equal(2 * map[0, 3] - norm[0, 3], mixed[0, 3], 5);
        }
    }
}
