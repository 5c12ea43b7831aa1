/*
 * Finds the tiles of a region whose step distance to the region's edge lies within a min-max
 * range, and keeps that set current as areas are carved out of the region. The constructor fills a
 * shared distance grid with -1 outside the region and int.MaxValue inside it. GetTiles then
 * overwrites the inside tiles with breadth-first distances from the edge. UpdateTiles later lowers
 * those distances around a newly blocked center while editing the set GetTiles returned.
 * UpdateTiles works from whatever distances the grid already holds, so it reflects edge distances
 * only after GetTiles has run.
 */
using System.Collections.Generic;

namespace Infrastructure
{
    public class DistanceFromBorderSearcher
    {
        /// <summary>
        /// Per-tile state: -1 is outside or blocked, int.MaxValue is inside but not yet reached,
        /// and any other value is the step count to the nearest edge.
        /// </summary>
        private int[,] distancesMap;
        private HashSet<GridPosition> allValidTiles;
        private int minDistance;
        private int maxDistance;
        private GridPosition mapSize;
        
        /// <summary>
        /// withinBordersTiles is kept by reference, not copied; every position in it must fit
        /// inside mapSize or the grid indexing throws.
        /// </summary>
        public DistanceFromBorderSearcher(HashSet<GridPosition> withinBordersTiles, int minDistance, int maxDistance, GridPosition mapSize)
        {
            this.allValidTiles = withinBordersTiles;
            distancesMap = new int[mapSize.x, mapSize.y];
            this.minDistance = minDistance;
            this.maxDistance = maxDistance;
            this.mapSize = mapSize;
            for (int x = 0; x < mapSize.x; x++)
            {
                for (int y = 0; y < mapSize.y; y++)
                {
                    distancesMap[x, y] = -1;
                }
            }

            foreach (var position in allValidTiles)
            {
                distancesMap[position.x, position.y] = int.MaxValue;
            }
        }

        public HashSet<GridPosition> GetTiles()
        {
            // One bucket per distance from 0 to maxDistance; minDistance must fall in that range
            // or the final bucket lookup throws.
            HashSet<GridPosition>[] positionsDistances = new HashSet<GridPosition>[maxDistance + 1];
            
            for (int i = 0; i <= maxDistance; i++)
            {
                positionsDistances[i] = new HashSet<GridPosition>();
            }
            
            //border tiles
            foreach (var tile in allValidTiles)
            {
                foreach (var neighborEdge in MapSearcher.directNeighbors)
                {
                    GridPosition neighborTile = tile + neighborEdge;
                    // An inside tile is on the edge when any neighbor is off the map or marked -1;
                    // a tile with several such neighbors is still stored once because the bucket
                    // is a set.
                    if (!MapUtils.IsInBounds(neighborTile, mapSize) || distancesMap[neighborTile.x, neighborTile.y] < 0)
                    {
                        positionsDistances[0].Add(tile);
                        distancesMap[tile.x, tile.y] = 0;
                    }
                }
            }

            // Breadth-first layering: only tiles still at int.MaxValue are claimed, so each tile
            // gets its smallest step count; tiles farther than maxDistance keep int.MaxValue and
            // land in no bucket.
            for (int currentDist = 0; currentDist < maxDistance; currentDist++)
            {
                foreach (var tile in positionsDistances[currentDist])
                {
                    foreach (var neighborEdge in MapSearcher.directNeighbors)
                    {
                        GridPosition neighborTile = tile + neighborEdge;
                        if (!MapUtils.IsInBounds(neighborTile, mapSize) || distancesMap[neighborTile.x, neighborTile.y] < int.MaxValue)
                        {
                            continue;
                        }

                        positionsDistances[currentDist + 1].Add(neighborTile);
                        distancesMap[neighborTile.x, neighborTile.y] = currentDist + 1;
                    }
                }
            }
            
            // The result reuses the minDistance bucket itself and adds the higher buckets into it;
            // for example, min 2 and max 4 return the tiles at distances 2, 3 and 4.
            var result = positionsDistances[minDistance];

            for (int currentDist = minDistance + 1; currentDist <= maxDistance; currentDist++)
            {
                foreach (var tile in positionsDistances[currentDist])
                {
                    result.Add(tile);
                }
            }

            return result;
        }

        /// <summary>
        /// origResult is edited in place: tiles pushed below minDistance are removed, and tiles at
        /// minDistance or more are added back only when allFreeBlockerTiles contains them.
        /// </summary>
        public void UpdateTiles(HashSet<GridPosition> origResult, GridPosition center, int distanceFromCenterToRemove, HashSet<GridPosition> allFreeBlockerTiles)
        {
            var currentExpand = new HashSet<GridPosition>() { center };
            distancesMap[center.x, center.y] = -1;
            origResult.Remove(center);
            
            // Example: distanceFromCenterToRemove 2, minDistance 1 and maxDistance 3 give zones 3
            // and 4 and 6 rings. Rings 1 and 2 become -1, ring 3 gets 0 as the new edge, ring 4
            // gets 1 and may rejoin the result, and the last ring gets 3, so no ring exceeds
            // maxDistance.
            int blockedDistanceZone = distanceFromCenterToRemove + 1;
            int unblockedDistanceZone = blockedDistanceZone + minDistance;
            int maxIterations = blockedDistanceZone + maxDistance;

            for (int currentDist = 0; currentDist < maxIterations; currentDist++)
            {
                var oldExpandTiles = currentExpand;
                currentExpand = new HashSet<GridPosition>();
                foreach (var tile in oldExpandTiles)
                {
                    foreach (var neighborEdge in MapSearcher.directNeighbors)
                    {
                        GridPosition neighborTile = tile + neighborEdge;
                        int neighborDist = currentDist + 1;
                        // Distance of this ring from the edge of the newly blocked area; it is
                        // negative inside the blocked radius.
                        int neighborRevDist = neighborDist - blockedDistanceZone;

                        // Skips tiles that already hold a distance no larger than this ring's, so
                        // the rings never overwrite a shorter distance and stop spreading where
                        // another edge is closer.
                        if (!MapUtils.IsInBounds(neighborTile, mapSize) || distancesMap[neighborTile.x, neighborTile.y] <= neighborRevDist)
                        {
                            continue;
                        }
                        
                        currentExpand.Add(neighborTile);
                        if (neighborDist <= distanceFromCenterToRemove)
                        {
                            //it's blocked by the new city so it's not valid for expanding and it's added as a blocked tile
                            distancesMap[neighborTile.x, neighborTile.y] = -1;
                            origResult.Remove(neighborTile);
                            continue;
                        }

                        if (neighborDist < unblockedDistanceZone)
                        {
                            //it's not blocked by the new city, but it's distance to a border is smaller then the min distance, so it's still blocked.
                            //it's also valid for expanding and might unblock tiles further from the city (i.e. make the round shape of the city)
                            distancesMap[neighborTile.x, neighborTile.y] = neighborRevDist;
                            origResult.Remove(neighborTile);
                            continue;
                        }
                        
                        //it's no longer blocked and is valid for further expansion
                        distancesMap[neighborTile.x, neighborTile.y] = neighborRevDist;
                        if (allFreeBlockerTiles.Contains(neighborTile))
                        {
                            origResult.Add(neighborTile);
                        }
                    }
                }
            }
        }
    }
}
