/*
 * Lays out islands over a grid of Voronoi quads and then opens passages between them. GenerateMap
 * is a coroutine that yields a frame after each stage: it builds the base Voronoi, blocks edge
 * areas, places city islands and runs the island iterations while mirroring the island generator's
 * id map into map. It then rewrites every tile with its quad's island id, picks one random tile
 * per island and links those tiles with a Delaunay spanning tree plus extra edges. Finally it
 * carves open the quads along those edges and clears isolated blockers. In the final map negative
 * values are blockers, 0 is open ground and positive values are island ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Infrastructure
{
    public class ConnectedIslandsMapGenerator
    {
        /// <summary>
        /// Replaced by the island generator's id map while islands are being created, so callers
        /// polling between yields see progress.
        /// </summary>
        public int[,] map;
        /// <summary>
        /// Island ids used here run from 1 to currentIslandId - 1, so this holds the largest one.
        /// </summary>
        public int highestIslandId;

        private Settings settings;
        
        private GridPosition mapSize;
        
        private VoronoiMapGenerator baseVoronoi;
        private VoronoiIslandGenerator islandGen;

        private IEnumerable<GridPosition> cityPositions;

        private HashSet<GridLine> connectingLines;
        /// <summary>
        /// Per island id, the tiles that may serve as that island's access point; index 0 is left
        /// null.
        /// </summary>
        private HashSet<GridPosition>[] positionsPerIsland;

        public ConnectedIslandsMapGenerator(Settings settings, IEnumerable<GridPosition> cityPositions)
        {
            this.settings = settings;
            mapSize = settings.mapSize;
            this.cityPositions = cityPositions;
            baseVoronoi = new VoronoiMapGenerator(mapSize.x, mapSize.y, new VoronoiMapGenerator.GenSettings()
            {
                countX = settings.wantedBaseQuadCount,
                countY = settings.wantedBaseQuadCount,
                variation = settings.voronoiVariation
            });
            islandGen = new VoronoiIslandGenerator(baseVoronoi, settings);
        }

        public IEnumerator GenerateMap()
        {
            Initialize();

            islandGen.BlockEdgeAreas();
            
            islandGen.CreateCityIslands(cityPositions);
            map = islandGen.islandIdMap;
            yield return null;
            
            var islandsEn = islandGen.CreateIslands();
            while (islandsEn.MoveNext())
            {
                map = islandGen.islandIdMap;
                yield return null;
            }
            map = islandGen.islandIdMap;
            highestIslandId = islandGen.currentIslandId - 1;
            
            IntegrateIslandResults();
            yield return null;

            var islandPositions = GetRandomAccessPoints();

            ConnectIslands(islandPositions);
            
            SmoothBlockers();
        }

        public GridLine[] GetIslandsGraph()
        {
            if (connectingLines == null)
            {
                Utils.LogException("Trying to get islands graph before generating. connectingLines is null.");
                return null;
            }
            return connectingLines.ToArray();
        }

        private void Initialize()
        {
            baseVoronoi.GenerateMap();
            map = new int[mapSize.x, mapSize.y];
        }

        private void IntegrateIslandResults()
        {
            // Index 0 gets no set because the loops start at 1; any positive id from
            // baseQuadToIsland must stay below currentIslandId to index this array.
            positionsPerIsland = new HashSet<GridPosition>[islandGen.currentIslandId];
            for (int i = 1; i < islandGen.currentIslandId; i++)
            {
                positionsPerIsland[i] = new HashSet<GridPosition>();
            }

            for (int x = 0; x < mapSize.x; x++)
            {
                for (int y = 0; y < mapSize.y; y++)
                {
                    var anchor = baseVoronoi.GetTileAnchorQuadrant(x, y);
                    var quadId = islandGen.baseQuadToIsland[anchor.x, anchor.y];
                    // Quads without an island (id 0) become blockers (-1), which ConnectIslands
                    // and SmoothBlockers later open up in part.
                    var val = quadId == 0 ? -1 : quadId;
                    map[x, y] = val;
                    // Row and column 0 are left out because GetDelaunay drops every triangle with
                    // a vertex below 1, so an access point there could never be linked.
                    if(x > 0 && y > 0 && val > 0)
                        positionsPerIsland[val].Add(new GridPosition(x,y));
                }
            }
        }

        private List<GridPosition> GetRandomAccessPoints()
        {
            var result = new List<GridPosition>();
            for (int i = 1; i < islandGen.currentIslandId; i++) //starting from 1 since 0 is the water
            {
                var newPos = positionsPerIsland[i].GetRandomElement<GridPosition>();
                // Islands for which no position came back are left out of the graph.
                if(newPos == null)
                    continue;
                result.Add(newPos);
            }
            return result;
        }

        private void ConnectIslands(List<GridPosition> accessPoints)
        {
            var triangulator = new DelaunayTriangulator(mapSize);
            var fullConnections = triangulator.GetDelaunay(accessPoints, mapSize.x, mapSize.y);
            // The spanning tree links the access points by short Delaunay edges;
            // AddAdditionalConnections then adds non-tree edges, which form loops.
            connectingLines = triangulator.GetMST(fullConnections);
            AddAdditionalConnections(fullConnections, connectingLines);
            
            var linePositions = new HashSet<GridPosition>();
            foreach (var connection in connectingLines)
            {
                // Each edge is rasterized at settings.connectionWidth and then widened below to
                // whole Voronoi quads.
                triangulator.GetLineGrids(connection.a, connection.b, linePositions, settings.connectionWidth);
            }
            var selectedQuads = new HashSet<GridPosition>();
            foreach (var position in linePositions)
            {
                selectedQuads.Add(baseVoronoi.GetTileAnchorQuadrant(position));
            }
            
            for (int x = 0; x < mapSize.x; x++)
            {
                for (int y = 0; y < mapSize.y; y++)
                {
                    var anchor = baseVoronoi.GetTileAnchorQuadrant(x, y);
                    // Only blocker tiles in a touched quad become open; island tiles keep their
                    // ids, so a passage never rewrites an island.
                    if(selectedQuads.Contains(anchor) && map[x,y] < 0)
                        map[x, y] = 0; //0 is no island
                }
            }
        }

        /// <summary>
        /// Candidates are the Delaunay edges not in the tree; the removals match because both sets
        /// hold edges normalized with Sort. Every candidate touching island 1 is added, then up to
        /// connectionsToRestore random ones from the rest.
        /// </summary>
        private void AddAdditionalConnections(HashSet<GridLine> fullConnections, HashSet<GridLine> connectingLines)
        {
            var notConnectedLines = new HashSet<GridLine>(fullConnections);
            foreach (var existing in connectingLines)
            {
                notConnectedLines.Remove(existing);
            }

            var checkMethods = new List<Func<GridLine, bool>>()
            {
                IsDirectionLeft, IsDirectionRight, IsDirectionUp, IsDirectionDown
            };

            // Iterates over a copy because the loop removes items from the set, and a HashSet
            // cannot be changed while it is being enumerated.
            foreach (var line in notConnectedLines.ToArray())
            {
                if (!IsCenter(line.a) && !IsCenter(line.b))
                    continue; //only accept additional connections to centers
                
                connectingLines.Add(line);
                notConnectedLines.Remove(line);
            }
            
            // Stops early once candidates run out, so a count above the number left is harmless;
            // zero or a negative count adds nothing.
            for (int i = 0; i < settings.connectionsToRestore && notConnectedLines.Count > 0; i++)
            {
                var addedLine = notConnectedLines.GetRandomElement<GridLine>();
                connectingLines.Add(addedLine);
                notConnectedLines.Remove(addedLine);
            }
        }

        private bool IsCenter(GridPosition pos)
        {
            // Access points are tile coordinates, so this reads the id at that tile; it is true
            // only for island id 1.
            return map[pos.x, pos.y] == 1;
        }

        private bool IsDirectionLeft(GridLine line)
        {
            return IsHorizontal(line) && IsCenterLarger(line, p => p.x);
        }
        
        private bool IsDirectionRight(GridLine line)
        {
            return IsHorizontal(line) && !IsCenterLarger(line, p => p.x);
        }

        private bool IsDirectionUp(GridLine line)
        {
            return !IsHorizontal(line) && IsCenterLarger(line, p => p.y);
        }

        private bool IsDirectionDown(GridLine line)
        {
            return !IsHorizontal(line) && !IsCenterLarger(line, p => p.y);
        }

        private bool IsHorizontal(GridLine line)
        {
            // A line is horizontal when its x span exceeds its y span; equal spans count as
            // vertical.
            return Mathf.Abs(line.a.x - line.b.x) > Mathf.Abs(line.a.y - line.b.y);
        }

        /// <summary>
        /// Takes the endpoint on island 1 as the source, or line.b when line.a is not on it, and
        /// compares the chosen axis. Example: a = (5,3) on island 1 and b = (2,4) is horizontal
        /// with 5 &gt; 2, so IsDirectionLeft is true.
        /// </summary>
        private bool IsCenterLarger(GridLine line, Func<GridPosition, int> getAxis)
        {
            var centerA = IsCenter(line.a);
            var src = centerA ? line.a : line.b;
            var dst = centerA ? line.b : line.a;
            return getAxis(src) > getAxis(dst);
        }

        /// <summary>
        /// Runs up to 20 passes. Each pass opens every blocker that has fewer than two blocker
        /// neighbors among its four orthogonal cells. Another pass follows whenever anything
        /// changed, because opening one cell can leave its neighbor isolated.
        /// </summary>
        private void SmoothBlockers()
        {
            var repeat = true;
            for (int i = 0; i < 20 && repeat; i++)
            {
                repeat = false;
                for (int x = 0; x < mapSize.x; x++)
                {
                    for (int y = 0; y < mapSize.y; y++)
                    {
                        if (map[x, y] >= 0) //only blockers are in the negative values
                            continue;
                        var cross = 0;
                        
                        //calculate how many blockers are next to this cell
                        //we are only checking the cross around the cell
                        for (int xi = x - 1; xi <= x + 1; xi++)
                        {
                            for (int yi = y - 1; yi <= y + 1; yi++)
                            {
                                // (xi == x) == (yi == y) holds for the cell itself and its four
                                // diagonals, so only orthogonal neighbors are counted, and cells
                                // outside the map count as open. A blocker on the map edge with
                                // one blocker neighbor gets cross = 1 and is opened.
                                if (xi == x == (yi == y) || !MapUtils.IsInBounds(xi, yi, map) || map[xi, yi] >= 0)//not blocker
                                    continue;
                                cross++;
                            }
                        }
                        
                        if(cross >= 2) //we want a min of 2 neighbors to consider this a tribond or more
                            continue; 
                        //otherwise remove it and set the map to be walkable
                        map[x, y] = 0; //0 is no island id
                        repeat = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Generation settings, either set field by field or read from a config entity.
        /// </summary>
        public class Settings
        {
            public GridPosition mapSize;
            public int wantedBaseQuadCount;
            public int connectionsToRestore;
            public int connectionWidth;
            public float removeNeighborChance;
            public float voronoiVariation;
            /// <summary>
            /// One entry per island iteration, each holding guide sizes and the min and max island
            /// count.
            /// </summary>
            public VoronoiIslandIterationDef[] iterationDefs;
            public int blockDistanceFromEdge;
            
            public Settings()
            {
                
            }

            public Settings(GridPosition mapSize, ConfigEntity config)
            {
                this.mapSize = mapSize;
                wantedBaseQuadCount = config.GetValue<int>("base-quad-count");
                removeNeighborChance = config.GetValue<float>("block-chosen-chance");
                voronoiVariation = config.GetValue<float>("voronoi-variation");
                connectionsToRestore = config.GetValue<int>("additional-connections");
                // These two keys are optional and default to 1; the other keys are read with
                // GetValue.
                blockDistanceFromEdge = config.GetValueOrDefault<int>("block-distance-from-edge", 1);
                connectionWidth = config.GetValueOrDefault<int>("connection-width", 1);
                
                var iterationsEntity = config.GetChild("iterations", false);
                // The array is sized from ChildNames and filled in the order that GetChildEntities
                // returns the child entries.
                iterationDefs = new VoronoiIslandIterationDef[iterationsEntity.ChildNames.Length];
                var index = 0;
                foreach (var defConfig in iterationsEntity.GetChildEntities())
                {
                    var def = new VoronoiIslandIterationDef
                    {
                        guideSizes = GetGuideSizes(defConfig),
                        maxIslandsMin = defConfig.GetValue<int>("min"),
                        maxIslandsMax = defConfig.GetValue<int>("max")
                    };
                    iterationDefs[index++] = def;
                }
            }

            protected GridPosition[] GetGuideSizes(ConfigEntity defConfig)
            {
                return ConfigUtils.ParseArray<GridPosition>(defConfig, "guides");
            }
        }
    }
}
