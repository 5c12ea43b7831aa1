/*
 * Answers questions about islands: which island a tile belongs to, which tiles an island has, and
 * how many connection hops separate two islands. The constructor copies a serializable State into
 * a tile-to-island grid and per-island tile lists. It then builds an undirected adjacency set per
 * island from the state's connection lines. GetIslandsInDistnace and GetDistances both run a
 * breadth-first search over that graph through EnqueueAndIterate. That helper marks each island
 * visited once and runs a callback at the island's first, and therefore shortest, hop count.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure
{
    public class IslandsMap
    {
        /// <summary>
        /// Island id per tile; only positive ids get tile lists.
        /// </summary>
        public int[,] tilesToIslandsMap;
        /// <summary>
        /// Indexed by island id; an id with no tiles keeps a null entry, which GetIslandTiles then
        /// returns.
        /// </summary>
        public List<GridPosition>[] tilesPerIsland;

        /// <summary>
        /// For each island, the endpoint lying on that island from the last connection line that
        /// BuildGraph read for it.
        /// </summary>
        public GridPosition[] islandConnectionPoints;
        public HashSet<int>[] islandConnections;

        /// <summary>
        /// Serializable snapshot of the tile grid, the connection lines joining tiles of two
        /// islands, and the largest id, which sizes every per-island array.
        /// </summary>
        [System.Serializable]
        public class State
        {
            public int[,] tilesToIslandsMap;
            public GridLine[] connections;
            public int highestIslandId;

            public State(int[,] tilesToIslandsMap, GridLine[] connections, int highestIslandId)
            {
                this.tilesToIslandsMap = tilesToIslandsMap;
                this.connections = connections;
                this.highestIslandId = highestIslandId;
            }
        }

        private State state;

        public int HighestIslandId =>state.highestIslandId;

        public IslandsMap(State state)
        {
            this.state = state;
            
            GridPosition mapSize = new GridPosition(state.tilesToIslandsMap.SizeX(), state.tilesToIslandsMap.SizeY());
            // A separate copy, so later edits to tilesToIslandsMap leave the state's grid
            // unchanged; BuildGraph reads the state's grid.
            tilesToIslandsMap = new int[mapSize.x, mapSize.y];

            // Every positive id in the grid must be at most highestIslandId, or the index throws.
            tilesPerIsland = new List<GridPosition>[state.highestIslandId + 1];
            for (int x = 0; x < mapSize.x; x++)
            {
                for (int y = 0; y < mapSize.y; y++)
                {
                    int island = state.tilesToIslandsMap[x, y];
                    tilesToIslandsMap[x, y] = island;
                    if (island > 0)
                    {
                        (tilesPerIsland[island] ??= new List<GridPosition>()).Add(new GridPosition(x, y));
                    }
                }
            }
            
            BuildGraph();
        }

        /// <summary>
        /// Returns the islands whose hop count from the source lies in [min, max] and that pass
        /// filter, in breadth-first order. The source counts as 0 hops, so min 0 can include it.
        /// The search stops after max hops.
        /// </summary>
        public List<int> GetIslandsInDistnace(int sourceIslandId, int min, int max, Func<int, bool> filter)
        {
            List<int> result = new List<int>();
            bool[] visitedIslands = new bool[state.highestIslandId + 1];
            Queue<int> fringe = new Queue<int>();
            
            EnqueueAndIterate(sourceIslandId, fringe, visitedIslands, id =>
            {
                IterateActionAddWithFilter(id, 0, min, max, filter, result);
            });
            fringe.Enqueue(sourceIslandId);
            
            // Each pass expands one ring: islands first reached from the current fringe sit at hop
            // count dist. For example, with source A linked to B and B linked to C, B is reported
            // at 1 and C at 2.
            for(int dist = 1; dist <= max; dist++)
            {
                Queue<int> newFringe = new Queue<int>();
                while(fringe.Count > 0)
                {
                    int island = fringe.Dequeue();
                    foreach(int connected in islandConnections[island])
                    {
                        EnqueueAndIterate(connected, newFringe, visitedIslands, id =>
                        {
                            IterateActionAddWithFilter(id, dist, min, max, filter, result);
                        });
                    }
                }
                fringe = newFringe;
            }

            return result;
        }

        /// <summary>
        /// Returns hop counts indexed by island id and searches until no new island is reached. Any
        /// id never reached keeps the array default of 0, the same value the source gets.
        /// </summary>
        public int[] GetDistances(int sourceIslandId)
        {
            int[] result = new int[state.highestIslandId + 1];
            bool[] visitedIslands = new bool[state.highestIslandId + 1];
            Queue<int> fringe = new Queue<int>();
            
            EnqueueAndIterate(sourceIslandId, fringe, visitedIslands, id =>
            {
                IterateSaveDistance(id, 0, result);
            });
            fringe.Enqueue(sourceIslandId);
            
            for(int dist = 1; fringe.Count > 0; dist++)
            {
                Queue<int> newFringe = new Queue<int>();
                while(fringe.Count > 0)
                {
                    int island = fringe.Dequeue();
                    foreach(int connected in islandConnections[island])
                    {
                        EnqueueAndIterate(connected, newFringe, visitedIslands, id =>
                        {
                            IterateSaveDistance(id, dist, result);
                        });
                    }
                }
                fringe = newFringe;
            }

            return result;
        }

        public IEnumerable<GridPosition> GetIslandTiles(int islandId)
        {
            return tilesPerIsland[islandId];
        }

        public int GetTileIsland(int x, int y)
        {
            return tilesToIslandsMap[x,y]; 
        }


        #region Private and protected functions
        
        /// <summary>
        /// The visited check runs before enqueueing, so an island reached from several fringe
        /// islands is queued and reported only once, at its first hop count.
        /// </summary>
        protected void EnqueueAndIterate(int islandId, Queue<int> queue, bool[] visitedIslands, Action<int> iterateAction)
        {
            if (visitedIslands[islandId])
            {
                return;
            }

            visitedIslands[islandId] = true;
            queue.Enqueue(islandId);
            iterateAction?.Invoke(islandId);
        }

        protected void IterateActionAddWithFilter(int islandId, int distance, int min, int max, Func<int, bool> filter, List<int> result)
        {
            // Both bounds are inclusive.
            if (distance < min || distance > max || !filter(islandId)) { return;  }
            result.Add(islandId);
        }

        protected void IterateSaveDistance(int islandId, int distance, int[] result)
        {
            result[islandId] = distance;
        }

        /// <summary>
        /// Edges are added in both directions. A line whose two endpoints lie on the same island
        /// adds a self-edge, which the visited check then ignores.
        /// </summary>
        protected void BuildGraph()
        {
            islandConnections = new HashSet<int>[state.highestIslandId + 1];
            islandConnectionPoints = new GridPosition[state.highestIslandId + 1];
            for (int i = 0; i < islandConnections.Length; i++)
            {
                islandConnections[i] = new HashSet<int>();
            }

            foreach(var line in state.connections)
            {
                // Line endpoints are tiles; each endpoint's island comes from the state's grid.
                int sourceIsland = state.tilesToIslandsMap[line.a.x, line.a.y];
                int targetIsland = state.tilesToIslandsMap[line.b.x, line.b.y];
                islandConnections[sourceIsland].Add(targetIsland);
                islandConnections[targetIsland].Add(sourceIsland);
                islandConnectionPoints[sourceIsland] = line.a;
                islandConnectionPoints[targetIsland] = line.b;
            }
        }


        #endregion
    }
}
