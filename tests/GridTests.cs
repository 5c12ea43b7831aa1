/*
 * Checks grid geometry: how MapObjectPositionCalc places a rotated footprint and snaps it, and how
 * GridPosition, GridPosStruct, WorldPosition and the Unity vectors convert to one another. It also
 * covers value equality and ordering, GridLine sorting, the mapping of direction indices to
 * neighbours, and the ConnectionDirections bit set. Tile (x, y) covers world x..x+1 by y..y+1, so
 * its centre is at +0.5 on each axis. A rotation of 1 swaps width and height: size 3,2 becomes
 * 2,3.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Xunit;

namespace MobileBase
{
    public class GridTests
    {
        private static (float, float) XY(WorldPosition p) => (p.x, p.y);

        [Fact]
        public void BuildingFootprintIsPlacedAndApproached()
        {
            // A 3 by 2 building turned a quarter, dropped at (5.3, 7.8) and snapped.
            var place = new MapObjectPositionCalc(new WorldPosition(5.3f, 7.8f), new GridPosition(3, 2), 1, true);
            // Rotated, the footprint is 2 by 3. The even width snaps x to a corner, so 5.3 becomes
            // 5; the odd height snaps y to a tile centre, so 7.8 becomes 7.5.
            Assert.Equal((5f, 7.5f), XY(place.center));
            // botLeft is the centre minus half the size: (5 - 1, 7.5 - 1.5) = (4, 6). topRight is
            // the last tile, (5, 8).
            Assert.Equal((new GridPosition(4, 6), new GridPosition(5, 8)), (place.botLeft, place.topRight));
            Assert.Equal(new GridPosition(2, 3), place.size);
            Assert.Equal(6, place.gridPositions.Distinct().Count());
            Assert.All(place.gridPositions, p => Assert.InRange(p.x, 4, 5));

            // The nearest tile of the footprint and the nearest point of its area.
            Assert.Equal(new GridPosition(5, 6), place.GetClosestPosition(9, 2));
            Assert.Equal(new GridPosition(4, 7), place.GetClosestPosition(new GridPosition(4, 7)));
            // The footprint covers world x 4..6 and y 6..9. (9, 2) clamps to the corner (6, 6),
            // (4.5, 12) clamps to the top edge, and a point inside is returned unchanged.
            Assert.Equal((6f, 6f), XY(place.GetClosestWorldPosition(new WorldPosition(9, 2))));
            Assert.Equal((4.5f, 9f), XY(place.GetClosestWorldPosition(new WorldPosition(4.5f, 12))));
            Assert.Equal((4.2f, 7f), XY(place.GetClosestWorldPosition(new WorldPosition(4.2f, 7))));
        }

        [Fact]
        public void FootprintsSnapByTheParityOfTheirSize()
        {
            // Odd sides centre on a tile, even sides on a tile corner; unsnapped ones floor.
            var odd = new MapObjectPositionCalc(new WorldPosition(2.9f, 3.2f), new GridPosition(3, 1), 0, true);
            // Width 3 is odd, so 2.9 goes to the tile centre 2.5, and height 1 is odd, so 3.2 goes
            // to 3.5. With a half of 1.5 that gives tiles 1..3 on row 3.
            Assert.Equal((2.5f, 3.5f), XY(odd.center));
            Assert.Equal((new GridPosition(1, 3), new GridPosition(3, 3)), (odd.botLeft, odd.topRight));
            var even = new MapObjectPositionCalc(new WorldPosition(2.6f, 3.4f), new GridPosition(2, 4), 2, true);
            // Rotation 2 keeps the size 2 by 4, and both sides are even, so 2.6 and 3.4 round to
            // the nearest corner, 3. botLeft is then (3 - 1, 3 - 2) = (2, 1).
            Assert.Equal((3f, 3f), XY(even.center));
            Assert.Equal((new GridPosition(2, 1), new GridPosition(3, 4)), (even.botLeft, even.topRight));
            var free = new MapObjectPositionCalc(new WorldPosition(2.6f, 3.4f), new GridPosition(2, 2), 3, false);
            Assert.Equal((2.6f, 3.4f), XY(free.center));
            // Unsnapped, the centre stays as given, and botLeft floors (2.6 - 1, 3.4 - 1) to (1,
            // 2).
            Assert.Equal(new GridPosition(1, 2), free.botLeft);
        }

        [Fact]
        public void PositionsConvertBetweenGridAndWorld()
        {
            var p = new GridPosition(2, 3);
            Assert.Equal((2.5f, 3.5f), XY(p.ToWorldCenter()));
            Assert.Equal((3f, 4f), XY(p.ToWorldTopRight()));
            // The corners run bottom-left, top-left, top-right, bottom-right.
            Assert.Equal(new[] { (2f, 3f), (2f, 4f), (3f, 4f), (3f, 3f) }, p.GetWorldCorners().Select(XY));
            Assert.Equal(p.GetWorldCorners(), p.ToStruct().GetWorldCorners());
            Assert.Equal(new GridPosition(5, 1), p + new GridPosition(3, -2));
            Assert.Equal(new GridPosStruct(1, 1), p - new GridPosStruct(1, 2));
            // Integer division truncates toward zero, so -3 / 2 gives -1, whereas the
            // world-to-grid conversion on the next line floors -0.5 to -1.
            Assert.Equal(new GridPosition(-1, -1), new GridPosition(-3, -3) / 2);
            Assert.Equal(new GridPosition(-1, 1), new WorldPosition(-0.5f, 1.5f).ToGridPosition());
            Assert.Equal(new GridPosStruct(-1, 1), new Vector2(-0.5f, 1.5f).ToGridPosStruct());
            // Each coordinate rounds to the nearest whole number: 2.6 becomes 3 and 1.4 becomes 1.
            Assert.Equal((3f, 1f), XY(new WorldPosition(2.6f, 1.4f).ToClosestGridCorner()));
            // The height goes into y, and the world y moves to z; FromVector3 on the next line
            // reads x and z back.
            Assert.Equal(new Vector3(1, 5, 2), new WorldPosition(1, 2).ToVector3(5));
            Assert.Equal((1f, 3f), XY(WorldPosition.FromVector3(new Vector3(1, 2, 3))));
            // The differences are 3 and 4, so the squared distance is 9 + 16 = 25, with no square
            // root taken.
            Assert.Equal(25f, new WorldPosition(1, 1).GetDistanceSquared(new WorldPosition(4, 5)));

            // Value equality in sets; order by row, then column, before null.
            var set = new HashSet<object> { new GridPosition(1, 2), new GridPosition(1, 2), new GridPosStruct(1, 2), new WorldPosition(1, 2), new WorldPosition(1, 2) };
            // Duplicates of the same type merge, but a GridPosition, a GridPosStruct and a
            // WorldPosition with equal coordinates stay distinct, which leaves 3 entries.
            Assert.Equal(3, set.Count);
            // Sorting uses y first and x second, so (5, 0) comes before both tiles on row 1. The
            // string cast gives "x,y".
            Assert.Equal(new[] { "5,0", "0,1", "1,1" }, new[] { new GridPosition(1, 1), new GridPosition(0, 1), new GridPosition(5, 0) }.OrderBy(x => x).Select(x => (string)x));
            Assert.Equal(-1, p.CompareTo(null));
            Assert.True(GridPosStruct.Null.IsNull);
        }

        [Fact]
        public void LinesEqualOnlyOnceSorted()
        {
            var a = new GridPosition(4, 1);
            var b = new GridPosition(0, 2);
            // Equality depends on end order, so the same segment given in reverse is a different
            // line until it is sorted.
            Assert.NotEqual(new GridLine(a, b), new GridLine(b, a));
            Assert.Equal(new GridLine(a, b).Sort(), new GridLine(b, a).Sort());
            // After sorting, a is the end that orders first by row: (4, 1) on row 1 comes before
            // (0, 2).
            Assert.Equal(a, new GridLine(b, a).Sort().a);
            Assert.Single(new HashSet<GridLine> { new GridLine(a, b).Sort(), new GridLine(b, a).Sort() });
            Assert.Equal("4,1-0,2", (string)new GridLine(a, b));
        }

        [Fact]
        public void DirectionIndicesStepToNeighboursAndBack()
        {
            var source = new GridPosition(5, 5);
            var steps = Enumerable.Range(0, 4).Select(i => Utils.GetPositionFromDirectionIndex(source, i)).ToList();
            // Index 0 steps +y, 1 steps +x, 2 steps -y, and 3 steps -x;
            // MapSearcher.directNeighbors lists the same offsets in the same order.
            Assert.Equal(new[] { new GridPosition(5, 6), new GridPosition(6, 5), new GridPosition(5, 4), new GridPosition(4, 5) }, steps);
            Assert.Equal(new[] { 0, 1, 2, 3 }, steps.Select(s => Utils.GetConnectedDirectionFromPositions(source, s)));
            Assert.Equal(steps, MapSearcher.directNeighbors.Select(n => source + n));
            // Diagonal neighbours and the source tile itself are not direct connections, and they
            // give -1.
            Assert.Equal(-1, Utils.GetConnectedDirectionFromPositions(source, new GridPosition(6, 6)));
            Assert.Equal(-1, Utils.GetConnectedDirectionFromPositions(source, source));
        }

        [Fact]
        public void ConnectionDirectionsKeepOneBitPerDirection()
        {
            // One bit is kept per direction, so adding 3 a second time leaves the count at 2.
            var c = new ConnectionDirections().Add(0).Add(3).Add(3);
            Assert.Equal(2, c.ConnectionsCount);
            Assert.True(c[3] && c.IsOn(0) && !c.IsOn(1));
            var other = new ConnectionDirections().Add(1).Add(3);
            Assert.Equal(3, c.Add(other).ConnectionsCount);
            // Add and Remove change c in place as well as returning it: c became {0, 1, 3} and
            // then {0}. That is why removing 0 on the next line leaves zero connections.
            Assert.Equal(new ConnectionDirections().Add(0), c.Remove(other));
            Assert.Equal(0, c.Remove(0).ConnectionsCount);
            // 1011_0100 has four set bits.
            Assert.Equal(4, ConnectionDirections.CountBits(0b1011_0100));
        }
    }
}
