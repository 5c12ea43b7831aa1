using UnityEngine;
using Random = UnityEngine.Random;

namespace Infrastructure
{
    /// <summary>
    /// Splits a sizeX by sizeY tile grid into countX by countY quadrants. Each quadrant has one
    /// anchor tile inside its cell, and every tile belongs to the quadrant with the nearest anchor.
    /// A new map is drawn in the constructor, so it can be queried at once.
    /// </summary>
    public class VoronoiMapGenerator : IVoronoiMap
    {
        public class GenSettings
        {
            public int countX;
            public int countY;
            /// <summary>
            /// How far an anchor may move from its cell middle, as a share of the cell size: 0
            /// keeps it in the middle, 1 lets it reach any tile of the cell.
            /// </summary>
            public float variation;
        }

        private GenSettings settings;
        private GridPosition[,] quadrants;
        private GridPosition[,] anchors;
        private GridPosition[,] tileQuadrants;

        public int SizeX { get; }
        public int SizeY { get; }
        public GridPosition QuadrantCount { get; }

        public VoronoiMapGenerator(int sizeX, int sizeY, GenSettings settings)
        {
            SizeX = sizeX;
            SizeY = sizeY;
            this.settings = settings;
            QuadrantCount = new GridPosition(settings.countX, settings.countY);
            quadrants = new GridPosition[settings.countX, settings.countY];
            for (int x = 0; x < settings.countX; x++)
            {
                for (int y = 0; y < settings.countY; y++)
                {
                    quadrants[x, y] = new GridPosition(x, y);
                }
            }
            GenerateMap();
        }

        /// <summary>
        /// Draws new anchors from UnityEngine.Random and assigns every tile again. Ties between
        /// anchors go to the lower quadrant x, then the lower y.
        /// </summary>
        public void GenerateMap()
        {
            float cellX = (float)SizeX / settings.countX;
            float cellY = (float)SizeY / settings.countY;
            anchors = new GridPosition[settings.countX, settings.countY];
            for (int x = 0; x < settings.countX; x++)
            {
                for (int y = 0; y < settings.countY; y++)
                {
                    anchors[x, y] = new GridPosition(GetAnchorCoord(x, cellX, SizeX), GetAnchorCoord(y, cellY, SizeY));
                }
            }

            tileQuadrants = new GridPosition[SizeX, SizeY];
            for (int tileX = 0; tileX < SizeX; tileX++)
            {
                for (int tileY = 0; tileY < SizeY; tileY++)
                {
                    var best = int.MaxValue;
                    for (int x = 0; x < settings.countX; x++)
                    {
                        for (int y = 0; y < settings.countY; y++)
                        {
                            var dx = anchors[x, y].x - tileX;
                            var dy = anchors[x, y].y - tileY;
                            var dist = dx * dx + dy * dy;
                            if (dist >= best)
                                continue;
                            best = dist;
                            tileQuadrants[tileX, tileY] = quadrants[x, y];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A random spot within variation of the cell around its middle, kept on a tile of the cell
        /// and of the map.
        /// </summary>
        private int GetAnchorCoord(int quad, float cellSize, int size)
        {
            var pos = Mathf.FloorToInt((quad + 0.5f + (Random.value - 0.5f) * settings.variation) * cellSize);
            var min = Mathf.CeilToInt(quad * cellSize);
            var max = Mathf.Min(Mathf.CeilToInt((quad + 1) * cellSize), size) - 1;
            return Mathf.Min(Mathf.Max(pos, min), max);
        }

        public GridPosition GetTileAnchorPoint(GridPosition tile)
        {
            return GetQuadrantAnchorPoint(GetTileAnchorQuadrant(tile));
        }

        public GridPosition GetQuadrantAnchorPoint(GridPosition quadrant)
        {
            return anchors[quadrant.x, quadrant.y];
        }

        /// <summary>
        /// Every quadrant is its own biome, numbered x + y * countX.
        /// </summary>
        public int GetQuadrantBiome(GridPosition quadrant)
        {
            return quadrant.x + quadrant.y * settings.countX;
        }

        public GridPosition GetTileAnchorQuadrant(GridPosition tile)
        {
            return tileQuadrants[tile.x, tile.y];
        }

        public GridPosition GetTileAnchorQuadrant(int x, int y)
        {
            return tileQuadrants[x, y];
        }

        public int GetTileBiome(GridPosition tile)
        {
            return GetQuadrantBiome(GetTileAnchorQuadrant(tile));
        }

        public int GetTileBiome(int x, int y)
        {
            return GetQuadrantBiome(GetTileAnchorQuadrant(x, y));
        }
    }
}
