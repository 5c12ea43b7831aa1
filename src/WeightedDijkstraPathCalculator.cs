/*
 * Dijkstra path calculator whose step cost comes from a caller-supplied function. The grid size
 * and blocked map go to the base class, and every edge cost is read from getWeight with the source
 * cell's x and y followed by the target cell's x and y.
 */
using System;
using UnityEngine;

namespace Infrastructure
{
    public class WeightedDijkstraPathCalculator : DijkstraPathCalculator
    {
        private string regionId;
        
        private bool[,] blocked;
        
        private int[,] distances;
        private int[,] parents;
        private IntMinHeap openNodes;

        private GridPosition size;
        private int sizeX;
        private int sizeY;
        
        private Func<int, int, int, int, int> getWeight;

        public WeightedDijkstraPathCalculator(GridPosition size, bool[,] blocked,
            Func<int, int, int, int, int> getWeight) : base(size, blocked)
        {
            this.getWeight = getWeight;
        }

        protected override int GetEdgeCost(int x, int y, int targetX, int targetY)
        {
            return getWeight(x, y, targetX, targetY);
        }
    }
}
