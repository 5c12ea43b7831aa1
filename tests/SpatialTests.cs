/*
 * Checks the grid space partition managers. One holds units placed at world points, whose tile is
 * derived from that point; the other holds buildings that cover rectangles of tiles and are found
 * by their nearest tile. The tests place objects on both sides of quad borders, query ranges with
 * and without filters, then move and remove objects. Each position change is followed by
 * ObjectMoved, which lets the manager re-file the object.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using Xunit;

namespace MobileBase
{
    public class SpatialTests
    {
        /// <summary>A unit standing at a world point; its tile is the one under it.</summary>
        public class Unit : IHasGridPosition, IHasWorldPosition
        {
            public string name;
            public WorldPosition WorldPosition { get; set; }
            /// <summary>
            /// The tile is recomputed from WorldPosition on every read, so the manager only learns
            /// of a move through ObjectMoved.
            /// </summary>
            public GridPosition GridPosition => WorldPosition.ToGridPosition();
            public Unit(string name, float x, float y) { this.name = name; WorldPosition = new WorldPosition(x, y); }
        }

        /// <summary>A building covering the tiles BotLeft..TopRight.</summary>
        public class Building : IHasRect
        {
            public string name;
            public GridPosition BotLeft { get; set; }
            public GridPosition TopRight { get; set; }
            public Building(string name, int x0, int y0, int x1, int y1) { this.name = name; BotLeft = new GridPosition(x0, y0); TopRight = new GridPosition(x1, y1); }
        }

        private static string[] Names(IEnumerable<Unit> units) => units.Select(u => u.name).OrderBy(n => n).ToArray();
        /// <summary>
        /// Unlike the unit version, this drops repeated names, so a building returned more than
        /// once still compares as one. The unit version keeps repeats, so a unit returned twice
        /// would fail its asserts.
        /// </summary>
        private static string[] Names(IEnumerable<Building> buildings) => buildings.Select(b => b.name).Distinct().OrderBy(n => n).ToArray();

        [Fact]
        public void UnitsAreFoundInRangeAcrossQuadsAndFollowTheirMoves()
        {
            // a sits on tile 9,9 in quad 0,0, while b sits on tile 10,10 in the next quad
            // diagonally, so the range queries below cross a quad border.
            var a = new Unit("a", 9.5f, 9.5f);
            var b = new Unit("b", 10.5f, 10.5f);
            var c = new Unit("c", 12.5f, 3.5f);
            var d = new Unit("d", 24.5f, 24.5f);
            // A 25 by 25 map in quads of 10: the last row and column of quads are partial.
            var space = new GridSpacePartitionManager<Unit>(new GridPosition(25, 25), 10, new[] { a, b, c, d });
            // b is √2 ≈ 1.414 away from a's point, so a radius of 1.5 includes it and 1.4 leaves
            // it out.
            Assert.Equal(new[] { "a", "b" }, Names(space.GetObjectsInRange(new WorldPosition(9.5f, 9.5f), 1.5f)));
            Assert.Equal(new[] { "a" }, Names(space.GetObjectsInRange(new WorldPosition(9.5f, 9.5f), 1.4f)));
            // Seen from (11, 5), c is about 2.12 away and b about 5.52, both within 6; a, at about
            // 4.74, is removed only by the filter.
            Assert.Equal(new[] { "b", "c" }, Names(space.GetObjectsInRange(new WorldPosition(11, 5), 6, u => u != a)));

            // Moves d from the far corner quad to tile 8,11.
            d.WorldPosition = new WorldPosition(8.2f, 11.7f);
            space.ObjectMoved(d);
            // Around (9.4, 11.4), d is about 1.24 away and b about 1.42, both within 1.5; a, at
            // about 1.90, is outside.
            var query = space.GetObjectsInRange(new WorldPosition(9.4f, 11.4f), 1.5f);
            Assert.Equal(new[] { "b", "d" }, Names(query));
            space.RemoveObject(b);
            // The same query object, enumerated again after the removal, no longer yields b, so
            // its result is not a snapshot taken when the call was made.
            Assert.Equal(new[] { "d" }, Names(query));
            Assert.Equal(new[] { "d" }, Names(space.GetObjectsInPos(new GridPosStruct(8, 11))));
            // Tile 0,0 holds nothing; a is found on 9,9 and c on 12,3.
            Assert.Equal(new[] { "a", "c" }, Names(space.GetObjectsInPositions(new HashSet<GridPosition> { new(9, 9), new(12, 3), new(0, 0) })));
            Assert.Equal(new[] { "a", "c", "d" }, Names(space.GetAllObjects()));
        }

        [Fact]
        public void BuildingsAreFoundByTheirNearestTile()
        {
            // The wall covers tiles 8..21 across and 8..9 up, which spans two quads in each
            // direction.
            var wall = new Building("wall", 8, 8, 21, 9);
            var hut = new Building("hut", 30, 30, 31, 31);
            var space = new RectGridSpacePartitionManager<Building>(new GridPosition(40, 40), 10, new[] { wall, hut });
            // The wall's area reaches y = 10, 2.5 from the source; its middle is far off.
            Assert.Equal(new[] { "wall" }, Names(space.GetObjectsInRange(new WorldPosition(15.5f, 12.5f), 2.5f)));
            Assert.Empty(space.GetObjectsInRange(new WorldPosition(15.5f, 12.5f), 2.4f));
            // The nearest points of both buildings, (22, 10) for the wall and (30, 30) for the
            // hut, are √116 ≈ 10.77 away, within 11.
            Assert.Equal(new[] { "hut", "wall" }, Names(space.GetObjectsInRange(new WorldPosition(26, 20), 11)));
            Assert.Equal(new[] { "wall" }, Names(space.GetObjectsInRange(new WorldPosition(26, 20), 11, x => x != hut)));

            // Moved out of the quads it covered, then removed.
            wall.BotLeft = new GridPosition(0, 30);
            wall.TopRight = new GridPosition(1, 31);
            space.ObjectMoved(wall);
            // Nothing remains near the wall's old area after it is re-filed.
            Assert.Empty(space.GetObjectsInRange(new WorldPosition(15.5f, 12), 5));
            // The wall's new area reaches x = 2, exactly 1 from (3, 31).
            Assert.Equal(new[] { "wall" }, Names(space.GetObjectsInRange(new WorldPosition(3, 31), 1)));
            space.RemoveObject(hut);
            // The hut is gone even for a point that lies inside its own tiles.
            Assert.Empty(space.GetObjectsInRange(new WorldPosition(31, 31), 3));
        }
    }
}
