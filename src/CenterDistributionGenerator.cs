/*
 * Selects the grid cells that carry one terrain id, or takes tile sets supplied by the caller, and
 * passes them with the distribution limits to GenerateCentersFromBorders. That method returns the
 * chosen centers and reports each one through resultAction. The limits come either from a config
 * entity or from public fields that the caller sets directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Infrastructure
{
    public partial class CenterDistributionGenerator
    {
        private GridPosition gridSize;
        private CenterDistributionData distribution;

        public CenterDistributionGenerator(GridPosition size, CenterDistributionData distribution)
        {
            gridSize = size;
            this.distribution = distribution;
        }
        
        /// <summary>
        /// The free set starts as its own copy of the wanted tiles, so removing tiles from it
        /// leaves allTiles unchanged.
        /// </summary>
        public HashSet<GridPosition> Generate(int[,] terrainGrid, int wantedId, Action<GridPosition> resultAction)
        {
            var allTiles = GetWantedTiles(terrainGrid, wantedId);
            var allFreeTiles = new HashSet<GridPosition>(allTiles);
            return GenerateCentersFromBorders(allTiles, allFreeTiles, distribution, resultAction);
        }

        public HashSet<GridPosition> Generate(HashSet<GridPosition> allTiles, HashSet<GridPosition> allFreeTiles, Action<GridPosition> resultAction)
        {
            return GenerateCentersFromBorders(allTiles, allFreeTiles, distribution, resultAction);
        }

        /// <summary>
        /// Scans only the gridSize range, so the map must be at least that large on both axes; any
        /// cells beyond it are ignored.
        /// </summary>
        private HashSet<GridPosition> GetWantedTiles(int[,] map, int wantedId)
        {
            var set = new HashSet<GridPosition>();
            for (int x = 0; x < gridSize.x; x++)
            {
                for (int y = 0; y < gridSize.y; y++)
                {
                    if(map[x,y] != wantedId)
                        continue;
                    set.Add(new GridPosition(x, y));
                }
            }
            return set;
        }

        public class CenterDistributionData
        {
            public int minDistanceFromBorders;
            public int maxDistanceFromBorders;
            public int separationBetweenCenters;

            /// <summary>
            /// Leaves all three limits at 0 for callers that fill in the fields themselves.
            /// </summary>
            public CenterDistributionData()
            {
                
            }

            public CenterDistributionData(ConfigEntity config)
            {
                minDistanceFromBorders = config.GetValue<int>("min-distance-from-border");
                maxDistanceFromBorders = config.GetValue<int>("max-distance-from-border");
                separationBetweenCenters = config.GetValue<int>("separation");
            }
        }
    }
}
