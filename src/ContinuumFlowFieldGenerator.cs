/*
 * Builds a flow field that steers units toward targets while taking crowds into account. Each
 * calculation first spreads the current units into per-cell crowd density and average crowd
 * velocity. It then passes these, with the cell costs and blocked cells, to
 * ContinuumDijkstraCalculator and turns every cell's parent into a step vector toward that parent.
 * Results are published under a lock; a reader polls LastCalcChanged and collects them with
 * FetchLastCalc, which clears the flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    public class ContinuumFlowFieldGenerator
    {
        /// <summary>
        /// Starts as an array of nulls; parentsCalc stays null until the first calculation
        /// finishes.
        /// </summary>
        private WorldPosition[,] lastCalc;
        private GridPosStruct[,] parentsCalc;
        private bool lastCalcChanged;
        private GridPosition size;
        private Settings settings;
        private float[,] crowdedness;
        private Vector2[,] crowdVelocity;

        public bool LastCalcChanged
        {
            get
            {
                bool changed;
                lock (checkLock)
                {
                    changed = lastCalcChanged;
                }
                return changed;
            }
        }
        public void FetchLastCalc(out WorldPosition[,] flowfield, out GridPosStruct[,] parents)
        {
            lock (checkLock)
            {
                flowfield = lastCalc;
                lastCalcChanged = false;
                parents = parentsCalc;
            }
        }
        /// <summary>
        /// Guards lastCalc, parentsCalc and lastCalcChanged so that a reader always gets a matching
        /// field, parents array and flag.
        /// </summary>
        private object checkLock = new object();



        public ContinuumFlowFieldGenerator(GridPosition size, Settings settings)
        {
            this.settings = settings;
            this.size = size;
            lastCalc = new WorldPosition[size.x, size.y];
            crowdedness = new float[size.x, size.y];
            crowdVelocity = new Vector2[size.x, size.y];
        }
        public void CalculateFlowField(int[,] costs, IEnumerable<GridPosStruct> targets, ContinuumEntity[] units)
        {
            // Must run first, since the Dijkstra settings below reference the crowd arrays it
            // fills.
            DoContinuum(units);
            ContinuumDijkstraCalculator.Settings dijSettings = new ContinuumDijkstraCalculator.Settings
            {
                blocked = settings.blocked,
                weights = costs,
                crowdedness = crowdedness,
                crowdVelocity = crowdVelocity,
                crowdCostToWeightMultiplier = settings.crowdCostToWeightMultiplier,
                minCrowdedness = settings.crowdednessMultiplier,
                maxCrowdPrice = settings.maxCrowdPrice
            };
            ContinuumDijkstraCalculator dijCalc = new ContinuumDijkstraCalculator(size, dijSettings);
            // A step limit is passed only when positive; zero or less leaves the calculator's own
            // limit.
            if (settings.maxSteps > 0)
                dijCalc.SetMaxSteps(settings.maxSteps);
            dijCalc.Calculate(targets);

            WorldPosition[,] newFlowField = new WorldPosition[size.x, size.y];
            GridPosStruct[,] newParentsArray = new GridPosStruct[size.x, size.y];
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    GridPosStruct parent = dijCalc.GetParent(x, y);
                    // Each cell stores the offset to its parent, e.g. cell (4,5) with parent (5,5)
                    // gets (1,0); cells without a parent get null.
                    newFlowField[x, y] = parent == GridPosStruct.Null ? null : new WorldPosition(parent.x - x, parent.y - y);
                    newParentsArray[x, y] = parent;
                }
            }
            
            // Fresh arrays are swapped in instead of overwriting the old ones, so arrays a reader
            // has already fetched stay unchanged.
            lock (checkLock)
            {
                lastCalcChanged = true;
                lastCalc = newFlowField;
                parentsCalc = newParentsArray;
            }
        }

        /// <summary>
        /// Splats each unit onto the four cells nearest it, weighting by 1 minus squared distance to
        /// the cell centre, then turns summed velocity into a mean scaled by unitSpeed.
        /// </summary>
        private void DoContinuum(ContinuumEntity[] units)
        {
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    // The crowd fields are rebuilt from scratch on every calculation.
                    crowdedness[x, y] = 0f;
                    crowdVelocity[x, y] = Vector2.zero;
                }
            }
            foreach (ContinuumEntity unit in units)
            {
                GridPosStruct gridPos = unit.position.ToGridPosStruct();
                float xFract = unit.position.x - Mathf.Floor(unit.position.x);
                float yFract = unit.position.y - Mathf.Floor(unit.position.y);
                // The neighbours chosen lie on the side nearer the unit, e.g. a unit at (3.2, 7.8)
                // touches cells (3,7), (2,7), (3,8) and (2,8).
                int xD = xFract <= 0.5f ? -1 : 1;
                int yD = yFract <= 0.5f ? -1 : 1;
                DoTile(gridPos.x, gridPos.y);
                DoTile(gridPos.x + xD, gridPos.y);
                DoTile(gridPos.x, gridPos.y + yD);
                DoTile(gridPos.x + xD, gridPos.y + yD);
                void DoTile(int x, int y) 
                {
                    if (!MapUtils.IsInBounds(x, y, size.x, size.y)) return;
                    float distSq = MapUtils.GetDistanceSquared(unit.position.x, unit.position.y, x + 0.5f, y + 0.5f);
                    // Cells whose centre is more than one unit away get nothing, e.g. at (3.2,
                    // 7.8) cell (3,7) gets weight 0.82 and cell (2,7) gets 0.42.
                    if (distSq > 1) return;
                    crowdedness[x, y] += settings.crowdednessMultiplier * (1 - distSq);
                    crowdVelocity[x, y] += unit.velocity * settings.crowdednessMultiplier * (1 - distSq);

                }
            }
            for (int x = 0; x < size.x; x++)
                for (int y = 0; y < size.y; y++)
                    if (crowdedness[x, y] > 0f)
                    {
                        crowdVelocity[x, y] = crowdVelocity[x, y] / crowdedness[x, y] / settings.unitSpeed;
                        // The normalised crowd velocity is capped at length 1.
                        if (crowdVelocity[x, y].sqrMagnitude > 1)
                            crowdVelocity[x, y] /= crowdVelocity[x, y].magnitude;
                    }
        }

        public struct Settings
        {
            public bool[,] blocked;
            public float crowdednessMultiplier;
            public float crowdCostToWeightMultiplier;
            public float unitSpeed;
            public int maxCrowdPrice;
            public int maxSteps;
        }
    }
}
