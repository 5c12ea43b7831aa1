/*
 * Computes shortest path costs on a grid from one or more source cells to every reachable cell,
 * with eight-way movement, blocked cells and a corner check for diagonal steps. Calculate fills a
 * distance table and a parent table, and the query methods only read those tables, so Calculate
 * must run before them. Cells are encoded as one integer id, x + y * width, both in the heap and
 * in the parent table. Straight steps cost 100 and diagonal steps 141 by default, and GetEdgeCost
 * can be overridden to change that.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    public class DijkstraPathCalculator
    {
        string regionId;
        /// <summary>
        /// blocked is indexed [x, y] and must cover size.x by size.y; the array is kept by
        /// reference, so later changes to it affect later calculations.
        /// </summary>
        public DijkstraPathCalculator(GridPosition size, bool[,] blocked)
        {
            this.size = size;
            this.sizeX = size.x;
            this.sizeY = size.y;
            this.blocked = blocked;
        }

        public void Calculate(IEnumerable<GridPosition> sources)
        {
            CalculateDistances(sources);
        }

        bool[,] blocked;
        int[,] distances;
        int[,] parents; 
        IntMinHeap openNodes;

        /// <summary>
        /// Returns the summed edge cost, for example 341 for two straight steps and one diagonal,
        /// or -1 for a cell no source reaches.
        /// </summary>
        public int GetDistanceMultiplied(int x, int y)
        {
            var ret = distances[x, y];
            if (ret == int.MaxValue)
            {
                return -1;
            }

            return ret;
        }

        /// <summary>
        /// Gives the offset from (x, y) to its parent: with width 10, parent id 23 is cell (3, 2),
        /// so for cell (4, 3) dx and dy are both -1. isNull is set for sources and unreached cells.
        /// </summary>
        public void GetParentDirection(int x, int y, out int dx, out int dy, out bool isNull)
        {
            var parId = parents[x, y];
            if (parId < 0)
            {
                dx = dy = 0;
                isNull = true;
                return;
            }

            isNull = false;
            dx = (parId % size.x - x);
            dy = (parId / size.x - y);
        }

        public GridPosition GetParent(int x, int y)
        {
            var parId = parents[x, y];
            if (parId < 0)
            {
                return null;
            }

            var parX = parId % size.x;
            var parY = parId / size.x;
            return new GridPosition(parX, parY);
        }

        void CalculateDistances(IEnumerable<GridPosition> sources)
        {
            // Tables are rebuilt on every call, so results from an earlier Calculate are
            // discarded.
            openNodes = new IntMinHeap(size.x * size.y);
            parents = new int[size.x, size.y];
            for (int i = 0; i < sizeX; i++)
            {
                for (int j = 0; j < sizeY; j++)
                {
                    parents[i, j] = -1;
                }
            }

            distances = new int[size.x, size.y];
            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    distances[i, j] = int.MaxValue;
                }
            }

            // Every source starts at distance 0 with no parent, so several sources grow one
            // combined field and each cell takes the cost from its nearest source.
            foreach (var source in sources)
            {
                distances[source.x, source.y] = 0;
                openNodes.Insert(source.x + source.y * sizeX, 0);
                parents[source.x, source.y] = -1;
            }
            while (openNodes.Count > 0)
            {
                var node = openNodes.ExtractMin().key;
                IterateNode(node);
            }
        }
        

        /// <summary>
        /// The first four entries are straight moves and the last four diagonal; IterateNode relies
        /// on that order through its neighbordId &gt; 3 test.
        /// </summary>
        public static GridPosition[] neighborsOrder = new[]
        {
            new GridPosition(-1, 0),
            new GridPosition(0, 1),
            new GridPosition(1, 0),
            new GridPosition(0, -1),
            new GridPosition(-1, 1),
            new GridPosition(1, 1),
            new GridPosition(1, -1),
            new GridPosition(-1, -1),
        };

        private GridPosition size;
        private int sizeX;
        private int sizeY;

        void IterateNode(int node)
        {
            var x = node % size.x;
            var y = node / size.x;

            var dist = distances[x, y];
            for (var neighbordId = 0; neighbordId < neighborsOrder.Length; neighbordId++)
            {
                var neighborPos = neighborsOrder[neighbordId];

                var nx = x + neighborPos.x;
                var ny = y + neighborPos.y;

                if (nx < 0 || nx >= sizeX) continue;
                if (ny < 0 || ny >= sizeY) continue;

                var nDist = distances[nx, ny];

                // Edge costs are positive, so a neighbor already at a distance no greater than the
                // current one cannot improve; this also skips the cell the current one was reached
                // from.
                if (nDist <= dist) continue;

                if (blocked[nx, ny]) continue;
                // A diagonal step is refused only when both orthogonal cells beside it are
                // blocked; with either one open, the step is allowed.
                if (neighbordId > 3 && blocked[x, ny] && blocked[nx, y]) continue;

                var newDist = dist + GetEdgeCost(x, y, nx, ny);

                if (newDist < nDist)
                {
                    distances[nx, ny] = newDist;
                    parents[nx, ny] = node;
                }

                // The neighbor is queued with its current distance, or its existing heap entry is
                // given that distance.
                int nodeId = nx + ny * sizeX;
                if (!openNodes.HasKey(nodeId))
                {
                    openNodes.Insert(nodeId, distances[nx, ny]);
                }
                else
                {
                    openNodes.Update(nodeId, distances[nx, ny]);
                }
            }
        }

        protected virtual int GetEdgeCost(int x, int y, int targetX, int targetY)
        {
            if (x != targetX && y != targetY)
                return 141;//Diagonal
            return 100;//Straight
        }
    }
}
