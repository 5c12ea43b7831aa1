using UnityEngine;
using UnityEngine.Rendering;
using System;

namespace Infrastructure
{
    /// <summary>
    /// Builds a mesh with four separate vertices per tile, so every tile can carry its own UVs and
    /// corner colors.
    /// </summary>
    public class TerrainMeshGenerator
    {
        protected RandomGenerator random;

        public static Mesh GenerateMeshFromTerrainGrid(int[,] grid, int tilesPerTexture, GridPosition textureVariations)
        {
            // The grid holds terrain at tile corners, so n corners give n-1 tiles.
            int terrainX = grid.GetLength(0) - 1;//-1 Since scale of terrain matches scale of grid and there's one more tile of terrain than tiles in grid
            int terrainY = grid.GetLength(1) - 1;//-1 Since scale of terrain matches scale of grid and there's one more tile of terrain than tiles in grid
            int vertexCountX = 2 * terrainX; //Each terrain tile has 4 vertices
            int vertexCountY = 2 * terrainY; //Each terrain tile has 4 vertices
            Vector3[] vertices = new Vector3[vertexCountX * vertexCountY];
            Color[] vertexColors = new Color[vertices.Length];
            Vector2[] UVs = new Vector2[vertices.Length];
            Vector2[] UV2s = new Vector2[vertices.Length];

            // One random texture variation for each tilesPerTexture×tilesPerTexture block. It uses
            // UnityEngine.Random, which the generator seeds.
            GridPosition[,] textureVariation = new GridPosition[Mathf.CeilToInt((float)terrainX / tilesPerTexture), Mathf.CeilToInt((float)terrainY / tilesPerTexture)];
            for (int x = 0; x < terrainX; x += tilesPerTexture)
            {
                for (int y = 0; y < terrainY; y += tilesPerTexture)
                {
                    textureVariation[x / tilesPerTexture, y / tilesPerTexture] = new GridPosition( UnityEngine.Random.Range(0, textureVariations.x), UnityEngine.Random.Range(0, textureVariations.y));
                }
            }

            //logic:
            //Every four vertices take the top left vertex of the texture(in respect to the tile it belongs to). shift it to the right by the size of a texture and down by the size of a texture
            //UV2s, the variation is just the offset
            float componentUVx = 1.0f / (tilesPerTexture * textureVariations.x);
            // UV size of one tile. Example: tilesPerTexture 4 with 2 variations across makes one
            // tile 1/8 wide.
            float componentUVy = 1.0f / (tilesPerTexture * textureVariations.y);
            for (int x = 0; x < terrainX; x++)
            {
                for(int y = 0; y < terrainY; y++)
                {
                    // Vertex layout is x-major inside each row: tile (x,y) starts at 4*(x +
                    // y*terrainX). The index loop below must use the same order.
                    int startVertex = x * 4 + y * 4 * terrainX;

                    //vertices

                    vertices[startVertex] = new GridPosition(x, y).ToWorldPosition().ToVector3();
                    vertices[startVertex + 1] = new GridPosition(x, y + 1).ToWorldPosition().ToVector3();
                    vertices[startVertex + 2] = new GridPosition(x + 1, y + 1).ToWorldPosition().ToVector3();
                    vertices[startVertex + 3] = new GridPosition(x + 1, y).ToWorldPosition().ToVector3();

                    //vertex colors
                    SetCornerTerrainsInVertexColors(grid, x, y, vertexColors, startVertex);

                    //texture offsets and variation
                    GridPosition variation = textureVariation[x / tilesPerTexture, y / tilesPerTexture];
                    // The position inside the texture block plus the offset of the chosen
                    // variation picks the sub-rect of the atlas.
                    Vector2 topLeftCorner = new Vector2((float)x % tilesPerTexture * componentUVx, (float)y % tilesPerTexture * componentUVy);
                    topLeftCorner += new Vector2(componentUVx * tilesPerTexture * variation.x, componentUVy * tilesPerTexture * variation.y);
                    UVs[startVertex] = topLeftCorner;
                    UVs[startVertex + 1] = new Vector2(topLeftCorner.x, topLeftCorner.y + componentUVy);
                    UVs[startVertex + 2] = new Vector2(topLeftCorner.x + componentUVx, topLeftCorner.y + componentUVy);
                    UVs[startVertex + 3] = new Vector2(topLeftCorner.x + componentUVx, topLeftCorner.y);

                    //corrections, in the future might use to handle percentage of coverage
                    UV2s[startVertex] = Vector2.zero;
                    UV2s[startVertex + 1] = Vector2.up;
                    UV2s[startVertex + 2] = Vector2.one;
                    UV2s[startVertex + 3] = Vector2.right;
                }
            }

            int[] indices = new int[terrainX * terrainY * 2 * 3]; //two triangles per tile = 6 indices for each tile
            for (int x = 0; x < terrainX; x++)
            {
                for (int y = 0; y < terrainY; y++)
                {
                    int meshOffset = x * 6 + y * 6 * terrainX;
                    int vertexOffset = x * 4 + y * 4 * terrainX; //Each tile has 4 vertices. 6 indices, 2 triangles = 4 vertices.
                    // Two triangles per tile: 0-1-2 and 2-3-0.
                    indices[meshOffset + 0] = vertexOffset;
                    indices[meshOffset + 1] = vertexOffset + 1;
                    indices[meshOffset + 2] = vertexOffset + 2;
                    indices[meshOffset + 3] = vertexOffset + 2;
                    indices[meshOffset + 4] = vertexOffset + 3;
                    indices[meshOffset + 5] = vertexOffset + 0;
                }
            }

            return new Mesh
            {
                // Set before the vertices: 16-bit indices reach only 65535 vertices.
                indexFormat = vertices.Length > ushort.MaxValue ? IndexFormat.UInt32 : IndexFormat.UInt16,
                vertices = vertices,
                triangles = indices, //specify the triangles as the indices
                uv = UVs,
                uv2 = UV2s,
                colors = vertexColors
            };
        }

        static void SetCornerTerrainsInVertexColors(int[,] grid, int x, int y, Color[] colors, int startIndex)
        {
            Color code = GetCornerTerrainsInColorCode(grid, x, y);
            colors[startIndex] = code;
            colors[startIndex + 1] = code;
            colors[startIndex + 2] = code;
            colors[startIndex + 3] = code;
        }

        /// <summary>
        /// Packs the four corner terrain ids into RGBA as id*0.1. This only fits ids 0..10 into the
        /// 0..1 color range.
        /// </summary>
        static Color GetCornerTerrainsInColorCode(int[,] grid, int x, int y) {
            int terrainA = grid[x, y + 1];
            int terrainB = grid[x + 1, y + 1];
            int terrainC = grid[x + 1, y];
            int terrainD = grid[x, y];
            return new Color(terrainA * 0.1f, terrainB * 0.1f, terrainC * 0.1f, terrainD * 0.1f); 
        }
    }
}
