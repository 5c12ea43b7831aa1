/*
 * Checks the grid path calculators on small hand-built grids: plain and weighted Dijkstra
 * distances and parents, IntMinHeap ordering, wall and diagonal blocking, and the continuum flow
 * field with a moving crowd. The plain calculator reports distances scaled to 100 per straight
 * step and 141 per diagonal, and -1 for blocked or unreachable cells. The Continuum and FlowField
 * helpers build the continuum calculators with uniform costs, so each test varies only blocking,
 * crowd direction, price cap, density or step limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Xunit;

namespace MobileBase.Tests
{
    public class PathFindingTests
    {
        [Fact]
        public void DijkstraMeasuresFromNearestSourceAroundBlockedCells()
        {
            var blocked = new bool[5, 5];
            blocked[2, 2] = true;
            var calc = new DijkstraPathCalculator(new GridPosition(5, 5), blocked);
            // With two sources, each cell measures from whichever source is nearer.
            calc.Calculate(new[] { new GridPosition(0, 0), new GridPosition(4, 4) });

            Assert.Equal(0, calc.GetDistanceMultiplied(4, 4));
            Assert.Equal(100, calc.GetDistanceMultiplied(3, 4));
            // (2,1) is one diagonal plus one straight step from (0,0): 141 + 100 = 241, which is
            // nearer than any route from (4,4).
            Assert.Equal(241, calc.GetDistanceMultiplied(2, 1));
            // The blocked cell itself gets -1.
            Assert.Equal(-1, calc.GetDistanceMultiplied(2, 2));
            Assert.Equal(new GridPosition(4, 4), calc.GetParent(3, 4));
            // (1,1) points back to the source (0,0), so its direction is (-1,-1); a source has no
            // parent, so isNull is set.
            calc.GetParentDirection(1, 1, out var dx, out var dy, out var isNull);
            Assert.Equal((-1, -1, false), (dx, dy, isNull));
            calc.GetParentDirection(0, 0, out dx, out dy, out isNull);
            Assert.True(isNull);
        }

        [Fact]
        public void WeightedDijkstraTakesEachStepCostFromDelegate()
        {
            // Entering the centre costs 1000, any other step 10, so the way from (0,1) to (2,1)
            // goes round it.
            var calc = new WeightedDijkstraPathCalculator(new GridPosition(3, 3), new bool[3, 3],
                (x, y, tx, ty) => tx == 1 && ty == 1 ? 1000 : 10);
            calc.Calculate(new[] { new GridPosition(0, 1) });

            // The delegate charges 10 for a diagonal too, so (0,1) to (1,0) or (1,2) and on to
            // (2,1) costs 20 and avoids the 1000 centre.
            Assert.Equal(20, calc.GetDistanceMultiplied(2, 1));
            // Every route into (1,1) must end with a step that costs 1000, and the shortest is a
            // single step from the source.
            Assert.Equal(1000, calc.GetDistanceMultiplied(1, 1));
            Assert.Equal(1, calc.GetParent(2, 1).x);
            Assert.NotEqual(1, calc.GetParent(2, 1).y);
        }

        [Fact]
        public void HeapExtractsByPriorityAfterUpdates()
        {
            var heap = new IntMinHeap(5);
            for (int key = 0; key < 5; key++)
            {
                // Keys 0 to 4 get priorities 50, 40, 30, 20 and 10; the updates drop key 0 to 5
                // and raise key 4 to 60, which gives the order 0, 3, 2, 1, 4.
                heap.Insert(key, 50 - key * 10);
            }
            heap.Update(0, 5);
            heap.Update(4, 60);

            var order = new List<int>();
            while (heap.Count > 0)
            {
                order.Add(heap.ExtractMin().key);
            }
            Assert.Equal(new[] { 0, 3, 2, 1, 4 }, order);
            // An extracted key is removed from the heap.
            Assert.False(heap.HasKey(0));
        }

        [Fact]
        public void CellsBehindWallAreUnreachable()
        {
            var blocked = new bool[4, 3];
            for (int y = 0; y < 3; y++)
            {
                // Column x=1 is walled from top to bottom, so nothing to its right can be reached
                // from (0,0).
                blocked[1, y] = true;
            }
            var calc = new DijkstraPathCalculator(new GridPosition(4, 3), blocked);
            calc.Calculate(new[] { new GridPosition(0, 0) });
            var continuum = Continuum(blocked, new GridPosStruct(0, 0));

            Assert.Equal(-1, calc.GetDistanceMultiplied(3, 1));
            Assert.Null(calc.GetParent(3, 1));
            // The continuum calculator marks an unreachable cell with an IsNull parent rather than
            // a null reference.
            Assert.True(continuum.GetParent(3, 1).IsNull);
            // (0,2) is reached straight from (0,1) on the open side of the wall.
            Assert.Equal(new GridPosStruct(0, 1), continuum.GetParent(0, 2));
        }

        [Fact]
        public void DiagonalIsRefusedOnlyBetweenTwoBlockedCells()
        {
            var both = new bool[2, 2];
            // With both cells beside the diagonal blocked, (1,1) is unreachable; with only one
            // blocked, the diagonal costs 141 and its parent is (0,0), which is
            // GridPosStruct.Zero.
            both[1, 0] = both[0, 1] = true;
            var one = new bool[2, 2];
            one[1, 0] = true;

            foreach (var (blocked, distance) in new[] { (both, -1), (one, 141) })
            {
                var calc = new DijkstraPathCalculator(new GridPosition(2, 2), blocked);
                calc.Calculate(new[] { new GridPosition(0, 0) });
                Assert.Equal(distance, calc.GetDistanceMultiplied(1, 1));
                var parent = Continuum(blocked, new GridPosStruct(0, 0)).GetParent(1, 1);
                Assert.Equal(distance < 0 ? GridPosStruct.Null : GridPosStruct.Zero, parent);
            }
        }

        [Fact]
        public void FlowFieldBendsAroundCrowdComingAgainstIt()
        {
            // The crowd moves at -1 along x, against the way to the target at (8,2); reading the
            // result with FetchLastCalc clears LastCalcChanged.
            var gen = FlowField(-1);
            Assert.True(gen.LastCalcChanged);
            gen.FetchLastCalc(out var flow, out var parents);
            Assert.False(gen.LastCalcChanged);

            // (2,2) leaves the row to pass the crowd; past the crowd the way is straight.
            Assert.Equal((1f, 1f), (flow[2, 2].x, Math.Abs(flow[2, 2].y)));
            Assert.Equal((1f, 0f), (flow[7, 2].x, flow[7, 2].y));
            Assert.Equal(new GridPosStruct(8, 2), parents[7, 2]);
            // The target cell has no flow vector and no parent.
            Assert.Null(flow[8, 2]);
            Assert.True(parents[8, 2].IsNull);
        }

        [Fact]
        public void CrowdPriceNeedsCrowdingAgainstStepAndIsCapped()
        {
            // Moving along the step, capped at 2, or one unit a cell (not above minCrowdedness):
            // each crowd costs too little to leave the row.
            var gens = new[] { FlowField(1), FlowField(-1, maxCrowdPrice: 2), FlowField(-1, unitsPerCell: 1) };
            foreach (var gen in gens)
            {
                gen.FetchLastCalc(out var flow, out _);
                Assert.Equal((1f, 0f), (flow[2, 2].x, flow[2, 2].y));
            }
        }

        [Fact]
        public void MaxStepsLimitsSettledCells()
        {
            // With maxSteps 4, cells next to the target such as (7,2) still settle, while the far
            // end (0,2) is left without a vector.
            FlowField(1, maxSteps: 4).FetchLastCalc(out var limited, out _);
            FlowField(1).FetchLastCalc(out var unlimited, out _);

            Assert.NotNull(limited[7, 2]);
            Assert.Null(limited[0, 2]);
            Assert.NotNull(unlimited[0, 2]);
        }

        /// <summary>
        /// Weight 1 everywhere and zero crowdedness, so only the blocked cells shape the parents.
        /// </summary>
        static ContinuumDijkstraCalculator Continuum(bool[,] blocked, GridPosStruct target)
        {
            int sizeX = blocked.GetLength(0), sizeY = blocked.GetLength(1);
            var weights = new int[sizeX, sizeY];
            foreach (var x in Enumerable.Range(0, sizeX))
            {
                foreach (var y in Enumerable.Range(0, sizeY))
                {
                    weights[x, y] = 1;
                }
            }
            var calc = new ContinuumDijkstraCalculator(new GridPosition(sizeX, sizeY), new ContinuumDijkstraCalculator.Settings
            {
                blocked = blocked, weights = weights, crowdedness = new float[sizeX, sizeY],
                crowdVelocity = new Vector2[sizeX, sizeY], minCrowdedness = 1, maxCrowdPrice = 10
            });
            calc.Calculate(new[] { target });
            return calc;
        }

        /// <summary>
        /// A 9x5 field of cell cost 10 with its target at (8,2), and a crowd of unitsPerCell units at
        /// each centre of (3,2)..(5,2) moving along x at crowdVelocityX. The crowd price of a cell is
        /// the units above one, doubled head-on. Going round costs (2,2) 820 more than the straight
        /// 4000, so a price of 4 a crowd cell (1200 in all) makes it go round and 2 (600) does not.
        /// </summary>
        static ContinuumFlowFieldGenerator FlowField(float crowdVelocityX, int maxCrowdPrice = 10,
            int unitsPerCell = 3, int maxSteps = 0)
        {
            var gen = new ContinuumFlowFieldGenerator(new GridPosition(9, 5), new ContinuumFlowFieldGenerator.Settings
            {
                blocked = new bool[9, 5], crowdednessMultiplier = 1, crowdCostToWeightMultiplier = 1,
                unitSpeed = 1, maxCrowdPrice = maxCrowdPrice, maxSteps = maxSteps
            });
            var costs = new int[9, 5];
            foreach (var x in Enumerable.Range(0, 9))
            {
                foreach (var y in Enumerable.Range(0, 5))
                {
                    costs[x, y] = 10;
                }
            }
            // Integer division i / unitsPerCell places unitsPerCell units at each of x = 3.5, 4.5
            // and 5.5 on y = 2.5.
            var units = Enumerable.Range(0, 3 * unitsPerCell).Select(i => new ContinuumEntity
            {
                position = new Vector2(3.5f + i / unitsPerCell, 2.5f), velocity = new Vector2(crowdVelocityX, 0)
            }).ToArray();
            // One target at (8,2), with the costs of 10 and the crowd built above.
            gen.CalculateFlowField(costs, new[] { new GridPosStruct(8, 2) }, units);
            return gen;
        }
    }
}
