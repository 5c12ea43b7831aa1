using System;
using System.Collections.Generic;

namespace Infrastructure
{
    public partial class CenterDistributionGenerator
    {
        /// <summary>
        /// Candidates are the free tiles whose distance from the border of allTiles lies within
        /// the configured range. Centres are picked from them at random one by one; each pick
        /// drops the candidates that are now too near it, until none remain.
        /// </summary>
        private HashSet<GridPosition> GenerateCentersFromBorders(HashSet<GridPosition> allTiles, HashSet<GridPosition> allFreeTiles, CenterDistributionData distribution, Action<GridPosition> resultAction)
        {
            var searcher = new DistanceFromBorderSearcher(allTiles, distribution.minDistanceFromBorders, distribution.maxDistanceFromBorders, gridSize);
            var candidates = searcher.GetTiles();
            candidates.IntersectWith(allFreeTiles);

            var result = new HashSet<GridPosition>();
            while (candidates.Count > 0)
            {
                var center = candidates.GetRandomElement();
                resultAction?.Invoke(center);
                result.Add(center);
                searcher.UpdateTiles(candidates, center, distribution.separationBetweenCenters, allFreeTiles);
            }
            return result;
        }
    }
}
