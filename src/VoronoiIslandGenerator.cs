/*
 * Splits a tile map into numbered islands made of quadrants from a base Voronoi map. Each
 * quadrant's island id lives in baseQuadToIsland, and isBaseQuadDesignated marks quadrants no
 * longer available. UpdateMap copies the ids into islandIdMap per tile after each change.
 * BlockEdgeAreas and CreateCityIslands designate quadrants directly. CreateIslands then builds
 * random guide Voronoi maps and grows islands from their polygons, skipping any polygon that
 * covers a quadrant already designated by earlier calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    public class VoronoiIslandGenerator
    {
        /// <summary>
        /// Every entry of baseQuadToIsland starts at 0, so quadrants that were never assigned read
        /// as this value too. Real island ids start at 1.
        /// </summary>
        public const int BlockedIslandId = 0;

        public int[,] islandIdMap;
        public int[,] baseQuadToIsland;
        public bool[,] isBaseQuadDesignated; //If designated, it's a part of an island, if not it's available for selection
        /// <summary>
        /// The id the next island receives, advanced after each island is placed.
        /// </summary>
        public int currentIslandId;

        ConnectedIslandsMapGenerator.Settings settings;

        IVoronoiMap baseVoronoi;
        GridPosition mapSize;
        GridPosition baseQuadCount;

        public VoronoiIslandGenerator(IVoronoiMap baseVoronoi, ConnectedIslandsMapGenerator.Settings settings)
        {
            this.baseVoronoi = baseVoronoi;
            mapSize = new GridPosition(baseVoronoi.SizeX, baseVoronoi.SizeY);
            baseQuadCount = baseVoronoi.QuadrantCount;
            this.settings = settings;

            baseQuadToIsland = new int[baseQuadCount.x, baseQuadCount.y];
            isBaseQuadDesignated = new bool[baseQuadCount.x, baseQuadCount.y];
            islandIdMap = new int[mapSize.x, mapSize.y];

            currentIslandId = 1;
        }

        public void BlockEdgeAreas()
        {
            Debug.Log("Distance to block from edges: " + settings.blockDistanceFromEdge);
            // Zero or a negative distance blocks nothing and leaves the map unchanged.
            if (settings.blockDistanceFromEdge <= 0) return;

            var blockedQuads = new HashSet<GridPosition>();

            //Contours
            for (int distFromEdge = 0; distFromEdge < settings.blockDistanceFromEdge; distFromEdge++)
            {
                // Each pass walks one rectangular ring of tiles. For a 10x8 map, ring 0 is x 0..9
                // at y 0 and 7 plus y 1..6 at x 0 and 9. Ring 1 is x 1..8 at y 1 and 6 plus y 2..5
                // at x 1 and 8.
                var minX = distFromEdge;
                var maxX = mapSize.x - 1 - distFromEdge;
                var minY = distFromEdge;
                var maxY = mapSize.y - 1 - distFromEdge;
                for (int x = minX; x <= maxX; x++)
                {
                    blockedQuads.Add(baseVoronoi.GetTileAnchorQuadrant(x, minY));
                    blockedQuads.Add(baseVoronoi.GetTileAnchorQuadrant(x, maxY));
                }
                // Starting at minY+1 and ending at maxY-1 leaves out the corners, which the x loop
                // already covered.
                for (int y = minY + 1; y <= maxY - 1; y++)
                {
                    blockedQuads.Add(baseVoronoi.GetTileAnchorQuadrant(minX, y));
                    blockedQuads.Add(baseVoronoi.GetTileAnchorQuadrant(maxX, y));
                }
            }

            //Mark blocked 
            foreach (var blockedQuad in blockedQuads)
            {
                //Id 0 means blocked.
                baseQuadToIsland[blockedQuad.x, blockedQuad.y] = BlockedIslandId;
                isBaseQuadDesignated[blockedQuad.x, blockedQuad.y] = true;
            }

            UpdateMap();
        }

        /// <summary>
        /// All city quadrants become one island, and their 3x3 neighbourhoods are designated too.
        /// An empty city list still uses up an island id.
        /// </summary>
        public void CreateCityIslands(IEnumerable<GridPosition> cityPositions)
        {
            var selection = new HashSet<GridPosition>();
            foreach (var cityPos in cityPositions)
            {
                selection.Add(baseVoronoi.GetTileAnchorQuadrant(cityPos.x, cityPos.y));
            }

            DesignateBasesAndRemove(selection, currentIslandId, true);
            ++currentIslandId;
            UpdateMap();
        }

        /// <summary>
        /// Runs as a coroutine and yields once per island placed. Each iteration builds fresh guide
        /// Voronoi maps at the configured resolutions and places islands until the guides run out
        /// or the island cap is reached.
        /// </summary>
        public IEnumerator CreateIslands()
        {
            foreach (var iter in settings.iterationDefs)
            {
                var guideMaps = new IVoronoiMap[iter.guideSizes.Length];
                for (int i = 0; i < iter.guideSizes.Length; i++)
                {
                    guideMaps[i] = new VoronoiMapGenerator(mapSize.x, mapSize.y, new VoronoiMapGenerator.GenSettings()
                    {
                        countX = iter.guideSizes[i].x,
                        countY = iter.guideSizes[i].y,
                        variation = settings.voronoiVariation
                    });
                }

                // Random.Range with ints excludes its upper bound, so the +1 makes maxIslandsMax
                // reachable. For min 2 and max 4, the cap is 2, 3 or 4.
                var routine = SetIslands(guideMaps, UnityEngine.Random.Range(iter.maxIslandsMin, iter.maxIslandsMax + 1));
                // Passes on each inner yield, so the caller advances one island per step.
                while (routine.MoveNext()) { yield return null; }

            }
        }

        //Setting islands on the BaseVoronoi map - marking as taken and filling up the island id map
        IEnumerator SetIslands(IVoronoiMap[] guides, int maxIslands)
        {
            // Polygons are plain objects compared by reference. The per-guide lookup keeps the
            // single instance for each coordinate so it can later be removed from this set.
            var allGuides = new HashSet<VoronoiPolgyon>();
            var quadCoordsToPolygon = new Dictionary<GridPosition, VoronoiPolgyon>[guides.Length];

            for (int i = 0; i < guides.Length; i++)
            {
                quadCoordsToPolygon[i] = new Dictionary<GridPosition, VoronoiPolgyon>();
                var map = guides[i];
                for (int x = 0; x < map.QuadrantCount.x; x++)
                {
                    for (int y = 0; y < map.QuadrantCount.y; y++)
                    {
                        var polygon = new VoronoiPolgyon { map = map, polygonCoords = new GridPosition(x, y) };
                        allGuides.Add(polygon);
                        quadCoordsToPolygon[i][polygon.polygonCoords] = polygon;
                    }
                }
            }

            //Remove already taken
            for (int tileX = 0; tileX < mapSize.x; tileX++)
            {
                for (int tileY = 0; tileY < mapSize.y; tileY++)
                {
                    var baseCoords = baseVoronoi.GetTileAnchorQuadrant(tileX, tileY);
                    if (isBaseQuadDesignated[baseCoords.x, baseCoords.y])
                    {
                        for (int i = 0; i < guides.Length; i++)
                        {
                            var quad = guides[i].GetTileAnchorQuadrant(tileX, tileY);
                            allGuides.Remove(quadCoordsToPolygon[i][quad]);
                        }
                    }
                }
            }


            while (allGuides.Count > 0)
            {
                var selectedGuide = allGuides.GetRandomElement(null);
                int selectedBiome = selectedGuide.map.GetQuadrantBiome(selectedGuide.polygonCoords);
                // Picks every base quadrant anchoring a tile whose biome in that guide equals the
                // chosen polygon's biome. This can include tiles outside the chosen polygon.
                HashSet<GridPosition> selectedBase = GetQuadsFromTileFilter(baseVoronoi, (x, y) => { return selectedGuide.map.GetTileBiome(x, y) == selectedBiome; });

                // When the removeNeighborChance roll fails, nothing is designated and the returned
                // set is empty. No guide polygon is then removed, and the same polygon can be
                // picked again later.
                var basesToRemove = DesignateBasesAndRemove(selectedBase, currentIslandId, UnityEngine.Random.value < settings.removeNeighborChance);

                // Removes from every guide each polygon that covers a tile anchored in a quadrant
                // just designated.
                foreach (var polyToRemove in GetPolygonsToRemove(guides, (x, y) =>
                {
                    var anchorQuad = baseVoronoi.GetTileAnchorQuadrant(x, y);
                    return basesToRemove.Contains(anchorQuad);
                }, (i, pos) => { return quadCoordsToPolygon[i][pos]; }))
                {
                    allGuides.Remove(polyToRemove);
                }

                UpdateMap();
                yield return null;

                currentIslandId++;
                // Stops once maxIslands islands are placed; the first is placed even for 0.
                if (--maxIslands <= 0) break;
            }
        }

        /// <summary>
        /// Rescans every tile and copies its anchor quadrant's id, so each call costs a full map
        /// pass.
        /// </summary>
        void UpdateMap()
        {

            for (int tileX = 0; tileX < mapSize.x; tileX++)
            {
                for (int tileY = 0; tileY < mapSize.y; tileY++)
                {
                    var baseQuad = baseVoronoi.GetTileAnchorQuadrant(tileX, tileY);
                    var id = baseQuadToIsland[baseQuad.x, baseQuad.y];
                    islandIdMap[tileX, tileY] = id;
                }
            }
        }

        class VoronoiPolgyon
        {
            public IVoronoiMap map;
            public GridPosition polygonCoords;
        }

        /// <summary>
        /// A quadrant is included if any one of its tiles passes the filter.
        /// </summary>
        static HashSet<GridPosition> GetQuadsFromTileFilter(IVoronoiMap voronoi, System.Func<int, int, bool> shouldSelect)
        {
            var designatedQuads = new HashSet<GridPosition>();
            for (int tileX = 0; tileX < voronoi.SizeX; tileX++)
            {
                for (int tileY = 0; tileY < voronoi.SizeY; tileY++)
                {
                    if (shouldSelect(tileX, tileY))
                    {
                        var quad = voronoi.GetTileAnchorQuadrant(tileX, tileY);
                        designatedQuads.Add(quad);
                    }
                }
            }

            return designatedQuads;
        }

        /// <summary>
        /// Every selected quadrant gets islandNum. Only with shouldRemove are the quadrant and its
        /// in-bounds 3x3 neighbourhood marked designated and returned. For quadrant (0,0) that
        /// neighbourhood is (0..1, 0..1), four quadrants.
        /// </summary>
        HashSet<GridPosition> DesignateBasesAndRemove(HashSet<GridPosition> selectedBase, int islandNum, bool shouldRemove)
        {
            var basesRemoved = new HashSet<GridPosition>();
            foreach (var selectedQuad in selectedBase)
            {

                baseQuadToIsland[selectedQuad.x, selectedQuad.y] = islandNum;
                if (shouldRemove)
                {
                    isBaseQuadDesignated[selectedQuad.x, selectedQuad.y] = true;
                    basesRemoved.Add(selectedQuad);

                    for (int x = -1; x <= 1; x++)
                    {
                        for (int y = -1; y <= 1; y++)
                        {
                            int neigborQuadX = x + selectedQuad.x;
                            int neigborQuadY = y + selectedQuad.y;

                            if (neigborQuadX >= 0 && neigborQuadX < baseQuadCount.x && neigborQuadY >= 0 && neigborQuadY < baseQuadCount.y)
                            {
                                isBaseQuadDesignated[neigborQuadX, neigborQuadY] = true;
                                // A neighbour keeps its island id unless it holds 0, in which case
                                // it becomes -1.
                                if (baseQuadToIsland[neigborQuadX, neigborQuadY] == BlockedIslandId) baseQuadToIsland[neigborQuadX, neigborQuadY] = -1;
                                basesRemoved.Add(new GridPosition(neigborQuadX, neigborQuadY));
                            }
                        }
                    }
                }
            }

            return basesRemoved;
        }

        /// <summary>
        /// Gathers, for each tile passing the predicate, the polygon under that tile in every
        /// guide, looked up through guideTileToQuad.
        /// </summary>
        HashSet<VoronoiPolgyon> GetPolygonsToRemove(IVoronoiMap[] guides, System.Func<int, int, bool> shouldRemoveTile, System.Func<int, GridPosition, VoronoiPolgyon> guideTileToQuad)
        {
            var quadsToRemove = new HashSet<VoronoiPolgyon>();
            for (int tileX = 0; tileX < mapSize.x; tileX++)
            {
                for (int tileY = 0; tileY < mapSize.y; tileY++)
                {
                    if (shouldRemoveTile(tileX, tileY))
                    {
                        for (int i = 0; i < guides.Length; i++)
                        {
                            var guideQuad = guides[i].GetTileAnchorQuadrant(tileX, tileY);
                            quadsToRemove.Add(guideTileToQuad(i, guideQuad));
                        }
                    }
                }
            }

            return quadsToRemove;
        }
    }

    /// <summary>
    /// One CreateIslands pass. guideSizes gives each guide map's quadrant counts in x and y, and
    /// maxIslandsMin and maxIslandsMax bound that pass's island cap, both inclusive.
    /// </summary>
    public class VoronoiIslandIterationDef
    {
        public GridPosition[] guideSizes;
        public int maxIslandsMin;
        public int maxIslandsMax;
    }
}
