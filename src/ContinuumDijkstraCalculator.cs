using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Multi-target Dijkstra over an 8-connected grid for crowd flow fields, with the neighbour
    /// order and corner rule of DijkstraPathCalculator. Each cell's parent is the next cell toward
    /// its nearest target.
    /// </summary>
    public class ContinuumDijkstraCalculator
    {
        public struct Settings
        {
            public bool[,] blocked;
            public int[,] weights;
            public float[,] crowdedness;
            public Vector2[,] crowdVelocity;
            public float crowdCostToWeightMultiplier;
            public float minCrowdedness;
            public int maxCrowdPrice;
        }

        private Settings settings;
        private int sizeX;
        private int sizeY;
        // Limit on settled cells unless SetMaxSteps replaces it.
        private int maxSteps = 10000;
        private int[,] distances;
        private int[,] parents;
        private IntMinHeap openNodes;

        public ContinuumDijkstraCalculator(GridPosition size, Settings settings)
        {
            this.sizeX = size.x;
            this.sizeY = size.y;
            this.settings = settings;
        }

        /// <summary>
        /// Stops Calculate after this many settled cells. Cells already reached keep their parent.
        /// </summary>
        public void SetMaxSteps(int maxSteps)
        {
            this.maxSteps = maxSteps;
        }

        public void Calculate(IEnumerable<GridPosStruct> targets)
        {
            openNodes = new IntMinHeap(sizeX * sizeY);
            distances = new int[sizeX, sizeY];
            parents = new int[sizeX, sizeY];
            for (int i = 0; i < sizeX; i++)
            {
                for (int j = 0; j < sizeY; j++)
                {
                    distances[i, j] = int.MaxValue;
                    parents[i, j] = -1;
                }
            }

            foreach (var target in targets)
            {
                distances[target.x, target.y] = 0;
                openNodes.Insert(target.x + target.y * sizeX, 0);
            }

            for (int steps = 0; steps < maxSteps && openNodes.Count > 0; steps++)
            {
                IterateNode(openNodes.ExtractMin().key);
            }
        }

        /// <summary>
        /// The next cell toward the nearest target, or GridPosStruct.Null for targets and cells not
        /// reached.
        /// </summary>
        public GridPosStruct GetParent(int x, int y)
        {
            var parId = parents[x, y];
            if (parId < 0)
            {
                return GridPosStruct.Null;
            }

            return new GridPosStruct(parId % sizeX, parId / sizeX);
        }

        void IterateNode(int node)
        {
            var x = node % sizeX;
            var y = node / sizeX;
            var dist = distances[x, y];
            for (var neighborId = 0; neighborId < DijkstraPathCalculator.neighborsOrder.Length; neighborId++)
            {
                var nx = x + DijkstraPathCalculator.neighborsOrder[neighborId].x;
                var ny = y + DijkstraPathCalculator.neighborsOrder[neighborId].y;
                if (nx < 0 || nx >= sizeX || ny < 0 || ny >= sizeY) continue;
                if (distances[nx, ny] <= dist || settings.blocked[nx, ny]) continue;
                // A diagonal step is refused only when both orthogonal cells beside it are blocked.
                var diagonal = neighborId > 3;
                if (diagonal && settings.blocked[x, ny] && settings.blocked[nx, y]) continue;

                // The unit walks the other way, from the neighbour into this node.
                var newDist = dist + GetStepCost(nx, ny, x, y, diagonal);
                if (newDist >= distances[nx, ny]) continue;
                distances[nx, ny] = newDist;
                parents[nx, ny] = node;
                var nodeId = nx + ny * sizeX;
                if (!openNodes.HasKey(nodeId))
                {
                    openNodes.Insert(nodeId, newDist);
                }
                else
                {
                    openNodes.Update(nodeId, newDist);
                }
            }
        }

        /// <summary>
        /// A step into (toX, toY) costs that cell's weight plus its crowd price, times 100 straight or
        /// 141 diagonal. The crowd price grows with the crowdedness above minCrowdedness, up to
        /// doubled when the crowd moves head-on against the step, and is capped at maxCrowdPrice.
        /// </summary>
        int GetStepCost(int fromX, int fromY, int toX, int toY, bool diagonal)
        {
            var crowdPrice = 0;
            var over = settings.crowdedness[toX, toY] - settings.minCrowdedness;
            if (over > 0)
            {
                // Crowd velocity against the unit's step direction: 1 head-on at full unit speed.
                var velocity = settings.crowdVelocity[toX, toY];
                var against = -(velocity.x * (toX - fromX) + velocity.y * (toY - fromY)) / (diagonal ? 1.41421356f : 1f);
                var cost = over * (1 + Mathf.Max(0f, against)) * settings.crowdCostToWeightMultiplier;
                crowdPrice = Mathf.RoundToInt(Mathf.Min(cost, settings.maxCrowdPrice));
            }

            return (settings.weights[toX, toY] + crowdPrice) * (diagonal ? 141 : 100);
        }
    }
}
