/*
 * Checks tile map generation and the algorithms behind it. TileBasedMapGenerator runs the steps
 * described by MapJson. The tests also cover island maps and their save and restore, centre
 * placement, the distance-from-border search, Delaunay triangles and Voronoi edges, the minimum
 * spanning tree, and line rasterising. Generate builds a fresh generator on each call and can be
 * given saved islands, then returns the named maps. StepDistances serves as an independent
 * reference: a breadth-first search over the four direct neighbours. Rect builds inclusive sets of
 * tiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DelaunayVoronoi;
using Infrastructure;
using Xunit;

namespace MobileBase
{
    public class MapGenerationTests
    {
        /// <summary>A 60 by 60 map (size 1,1 times sizeRef 60) made by all five step classes.</summary>
        private const string MapJson = """
            { "size": "1,1", "city-halfsize": 2, "steps": {
                "perlin": { "class": "TileMapGenStepGeneratePerlin", "rawmaps": { "height": 3, "detail": 9 },
                    "combinedmaps": { "mix": { "height": 0.7, "detail": 0.3 } } },
                "round": { "class": "TileMapGenStepRoundPerlin", "maps": { "mix-norm": "mix-round" }, "steps": 4 },
                "center": { "class": "TileMapGenTweakCenter", "maps": { "mix-round": "mix-center" }, "full-distance": 5,
                    "fade-range": 10, "target-value": 0.5, "anchorposition": "0.5,0.5" },
                "terrains": { "class": "TileMapGenTerrainsFromPerlin", "default": "grass", "result": "terrain", "rules": {
                    "low": { "map": "mix-center", "min": 0, "max": 0.3, "terrain": "water" },
                    "high": { "map": "mix-center", "min": 0.75, "max": 1, "terrain": "hills" } } },
                "islands": { "class": "TileMapGenVoronoiIslandsMap", "result": "blocked", "result-islandmap": "islands",
                    "blocked-terrain": "rock", "open-terrain": "grass", "base-quad-count": 12, "block-chosen-chance": 1,
                    "voronoi-variation": 0.8, "additional-connections": 2, "connection-width": 2,
                    "iterations": { "first": { "guides": ["8,8"], "min": 3, "max": 5 } } } } }
            """;

        private static Dictionary<string, object> Generate(int seed, IslandsMap.State saved = null)
        {
            // 60 is the size reference: the config size of 1,1 multiplied by 60 gives a 60 by 60
            // map.
            var gen = new TileBasedMapGenerator(JsonConfigParser.ParseConfig(new[] { MapJson }), 60, new List<Type>(), null);
            if (saved != null)
                gen.SetData("~saved-islands-data~", saved);
            return gen.GenerateMap(seed).mapData;
        }

        /// <summary>The tiles x0..x1 by y0..y1, both ends included.</summary>
        private static HashSet<GridPosition> Rect(int x0, int y0, int x1, int y1) =>
            new(Enumerable.Range(x0, x1 - x0 + 1).SelectMany(x => Enumerable.Range(y0, y1 - y0 + 1).Select(y => new GridPosition(x, y))));

        /// <summary>Step distances from the starts over the tiles passing open; -1 where not reached.</summary>
        private static int[,] StepDistances(GridPosition size, IEnumerable<GridPosition> starts, Func<GridPosition, bool> open)
        {
            var dist = new int[size.x, size.y];
            // Every tile starts at -1, meaning not reached.
            foreach (var p in Rect(0, 0, size.x - 1, size.y - 1))
                dist[p.x, p.y] = -1;
            var queue = new Queue<GridPosition>(starts);
            foreach (var s in queue)
                dist[s.x, s.y] = 0;
            while (queue.Count > 0)
            {
                var p = queue.Dequeue();
                foreach (var n in MapSearcher.directNeighbors.Select(n => p + n))
                {
                    // A tile is skipped when it is off the map, already has a distance, or is not
                    // open. Because the queue processes tiles in order of distance, the first
                    // distance a tile receives is its shortest.
                    if (!MapUtils.IsInBounds(n, size) || dist[n.x, n.y] >= 0 || !open(n))
                        continue;
                    dist[n.x, n.y] = dist[p.x, p.y] + 1;
                    queue.Enqueue(n);
                }
            }
            return dist;
        }

        [Fact]
        public void TileMapFollowsTheSeedAndJoinsItsIslands()
        {
            var map = Generate(42);
            var again = Generate(42);
            foreach (var key in new[] { "mix-center", "terrain", "blocked" })
                Assert.Equal(map[key] as Array, again[key] as Array);
            var islands = (IslandsMap.State)map["islands"];
            Assert.Equal(islands.tilesToIslandsMap, ((IslandsMap.State)again["islands"]).tilesToIslandsMap);
            Assert.NotEqual(map["terrain"] as Array, Generate(7)["terrain"] as Array);

            // Rounded to quarters, pulled to 0.5 around the centre, then terrains by rule order.
            var round = (float[,])map["mix-round"];
            var center = (float[,])map["mix-center"];
            var terrain = (int[,])map["terrain"];
            // Multiplying by 4 leaves no fraction only for multiples of 0.25, which is what
            // rounding with 4 steps produces.
            Assert.All(round.Cast<float>(), v => Assert.Equal(0f, v * 4 % 1));
            // (32, 28) lies well inside full-distance 5 of the map's middle, so it takes the
            // target value exactly.
            Assert.Equal(0.5f, center[32, 28]);
            foreach (var p in Rect(0, 0, 59, 59))
                Assert.Equal(center[p.x, p.y] <= 0.3f ? 0 : center[p.x, p.y] >= 0.75f ? 1 : 2, terrain[p.x, p.y]);

            // The city square is one island; every open tile is reached from it; blocked tiles are rock.
            var tiles = islands.tilesToIslandsMap;
            // city-halfsize 2 around the middle gives the 5 by 5 square 28..32, and all of it
            // belongs to island 1.
            Assert.All(Rect(28, 28, 32, 32), p => Assert.Equal(1, tiles[p.x, p.y]));
            Assert.True(islands.highestIslandId >= 4);
            // Negative island values mark blocked tiles, so the search walks only over open tiles.
            var dist = StepDistances(new GridPosition(60, 60), new[] { new GridPosition(30, 30) }, p => tiles[p.x, p.y] >= 0);
            var blocked = (int[,])map["blocked"];
            foreach (var p in Rect(0, 0, 59, 59))
            {
                // Every open tile is reached from the city, and no blocked tile is.
                Assert.Equal(tiles[p.x, p.y] < 0, dist[p.x, p.y] < 0);
                // The blocked map holds rock (3) where the island map is negative and grass (2)
                // everywhere else.
                Assert.Equal(tiles[p.x, p.y] < 0 ? 3 : 2, blocked[p.x, p.y]);
            }
        }

        [Fact]
        public void SavedIslandsAreRestoredAndLoadedInsteadOfNewOnes()
        {
            var first = Generate(42);
            var state = (IslandsMap.State)first["islands"];
            var stream = new MemoryStream();
            // The state is wrapped in IslandsData, the type used for saving, so the round trip
            // goes through the same type a save would.
            new BinaryFormatter().Serialize(stream, new IslandsData { islandsState = state });
            stream.Position = 0;
            var restored = ((IslandsData)new BinaryFormatter().Deserialize(stream)).islandsState;
            Assert.Equal(state.tilesToIslandsMap, restored.tilesToIslandsMap);
            Assert.Equal(state.connections, restored.connections);

            // Every island is reached over the corridors from the city island.
            var islands = new IslandsMap(restored);
            var hops = islands.GetDistances(1);
            // Range(2, H - 1) covers ids 2..H. Each of them must be at least one hop from the city
            // island.
            Assert.All(Enumerable.Range(2, islands.HighestIslandId - 1), id => Assert.True(hops[id] > 0));
            Assert.All(islands.GetIslandTiles(2), p => Assert.Equal(2, islands.GetTileIsland(p.x, p.y)));

            // Another seed given the saved islands keeps them and their blocked tiles.
            var loaded = Generate(7, restored);
            // The saved state object is used as it is, not rebuilt, and the blocked map derived
            // from it matches the first seed's.
            Assert.Same(restored, loaded["islands"]);
            Assert.Equal(first["blocked"] as Array, loaded["blocked"] as Array);
        }

        [Fact]
        public void IslandGraphAnswersHopQueries()
        {
            // Islands 1-2-3-4 in a chain, 5 unlinked; -1 is blocked, 0 open water.
            var tiles = new[,] { { 1, 1 }, { 1, -1 }, { 2, 2 }, { 3, 0 }, { 4, 5 } };
            var lines = new[]
            {
                new GridLine(new GridPosition(0, 0), new GridPosition(2, 0)),
                new GridLine(new GridPosition(2, 1), new GridPosition(3, 0)),
                new GridLine(new GridPosition(3, 0), new GridPosition(4, 0)),
            };
            var islands = new IslandsMap(new IslandsMap.State(tiles, lines, 5));
            // The array is indexed by island id, and slot 0 is unused. Island 5 is unreachable and
            // reads 0, the same as the start island 1.
            Assert.Equal(new[] { 0, 0, 1, 2, 3, 0 }, islands.GetDistances(1));
            // The filter only drops results, not paths: island 4 is still reached through the
            // excluded island 3.
            Assert.Equal(new[] { 2, 4 }, islands.GetIslandsInDistnace(1, 1, 3, id => id != 3));
            Assert.Equal(new[] { 1, 2 }, islands.GetIslandsInDistnace(1, 0, 1, id => true));
            // The tiles are listed x first, then y.
            Assert.Equal(new[] { new GridPosition(0, 0), new GridPosition(0, 1), new GridPosition(1, 0) }, islands.GetIslandTiles(1));
            Assert.Equal(new GridPosition(2, 1), islands.islandConnectionPoints[2]);
            // Island 2 has lines to islands 1 and 3, and its connection set holds both.
            Assert.Equal(new[] { 1, 3 }, islands.islandConnections[2].OrderBy(x => x));
        }

        [Fact]
        public void CentresKeepTheirDistancesFromBordersAndEachOther()
        {
            // A rectangle with a notch cut from its top.
            var grid = new int[30, 24];
            var region = Rect(2, 3, 26, 21);
            region.RemoveWhere(p => p.x > 10 && p.x < 15 && p.y > 8);
            foreach (var p in region)
                grid[p.x, p.y] = 1;
            // Region tiles with an outside neighbour are the starts, at distance 0, so borderDist
            // counts steps from the region's edge tiles.
            var borderDist = StepDistances(new GridPosition(30, 24), region.Where(p => MapSearcher.directNeighbors.Any(n => !region.Contains(p + n))), region.Contains);
            var data = new CenterDistributionGenerator.CenterDistributionData { minDistanceFromBorders = 2, maxDistanceFromBorders = 6, separationBetweenCenters = 3 };
            var generator = new CenterDistributionGenerator(new GridPosition(30, 24), data);
            Utils.SetRandomSeed(5);
            var reported = new List<GridPosition>();
            // Every centre returned is also passed to the callback, as the comparison below
            // confirms.
            var centres = generator.Generate(grid, 1, reported.Add);

            Assert.Equal(centres.OrderBy(p => p), reported.OrderBy(p => p));
            Assert.True(centres.Count >= 8);
            Assert.All(centres, p => Assert.InRange(borderDist[p.x, p.y], 2, 6));
            // Separation plus the minimum border distance, in steps.
            Assert.All(centres, a => Assert.All(centres.Where(b => b != a), b => Assert.True(Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) >= 6)));

            // Only free tiles become centres.
            var free = new HashSet<GridPosition>(region.Where(p => p.x < 12));
            // This overload takes the region and the free tiles as sets, with no callback; centres
            // may only come from the free half, x below 12.
            var inFree = generator.Generate(region, free, null);
            Assert.NotEmpty(inFree);
            Assert.All(inFree, p => Assert.Contains(p, free));
        }

        [Fact]
        public void BorderDistancesAreStepsToTheNearestOutsideTile()
        {
            // The whole 7 by 7 map is inside, so the map edge is the border.
            var all = Rect(0, 0, 6, 6);
            var searcher = new DistanceFromBorderSearcher(all, 1, 2, new GridPosition(7, 7));
            var band = searcher.GetTiles();
            // Dist is 0 on the map's edge tiles. The band with parameters 1 and 2 is exactly the
            // tiles at Dist 1 or 2; for example, (1, 3) is in it and (3, 3) is not.
            int Dist(GridPosition p) => Math.Min(Math.Min(p.x, 6 - p.x), Math.Min(p.y, 6 - p.y));
            Assert.Equal(all.Where(p => Dist(p) is 1 or 2).OrderBy(p => p), band.OrderBy(p => p));

            // A centre cuts out its tile; its direct neighbours are now too near that new border.
            var expected = band.Where(p => Math.Abs(p.x - 3) + Math.Abs(p.y - 3) > 1).ToList();
            // The centre (3, 3) becomes a new border, so its four direct neighbours, all at Dist
            // 2, drop out of the band.
            searcher.UpdateTiles(band, new GridPosition(3, 3), 0, all);
            Assert.Equal(expected.OrderBy(p => p), band.OrderBy(p => p));
        }

        [Fact]
        public void DelaunayTrianglesHoldNoOtherPointInTheirCircle()
        {
            var random = new System.Random(3);
            // Coordinates fall in 1..49, inside the 0..50 area, and duplicates are removed so
            // every point is distinct.
            var points = Enumerable.Range(0, 40).Select(_ => new Point(random.Next(1, 50), random.Next(1, 50))).Distinct().ToList();
            var delaunay = new Delaunay();
            delaunay.GeneratePoints(0, 50, 50);
            var triangles = delaunay.BowyerWatson(points).ToList();

            // With the three helper points, Euler's formula gives 2n + 1 triangles.
            Assert.Equal(2 * points.Count + 1, triangles.Count);
            // Only triangles whose corners are all real points are checked; triangles touching a
            // helper vertex are skipped.
            foreach (var t in triangles.Where(t => t.Vertices.All(points.Contains)))
            {
                var c = t.Circumcenter;
                double R2(Point p) => (p.X - c.X) * (p.X - c.X) + (p.Y - c.Y) * (p.Y - c.Y);
                // The 1e-9 slack allows for points lying on the circle itself, within rounding.
                Assert.All(points.Except(t.Vertices), p => Assert.True(R2(p) >= R2(t.Vertices[0]) - 1e-9));
            }

            // Each shared edge gives one region edge, whichever side it is seen from.
            var edges = new Voronoi().GenerateEdgesFromDelaunay(triangles);
            // A triangulation with T triangles and a hull of 3 has (3T - 3) / 2 interior edges,
            // which for T = 2n + 1 is 3n.
            Assert.Equal((3 * triangles.Count - 3) / 2, edges.Count());
        }

        [Fact]
        public void VoronoiTilesBelongToTheNearestAnchor()
        {
            Utils.SetRandomSeed(3);
            var map = new VoronoiMapGenerator(40, 30, new VoronoiMapGenerator.GenSettings { countX = 6, countY = 5, variation = 1 });
            var quads = Rect(0, 0, 5, 4);
            int Dist(GridPosition a, GridPosition b) => MapUtils.GetDistanceSquared(a, b);
            foreach (var q in quads)
            {
                var anchor = map.GetQuadrantAnchorPoint(q);
                // Integer division maps an anchor back to its quadrant; for example, x = 13 gives
                // 13 * 6 / 40 = 1.
                Assert.Equal((q.x, q.y), (anchor.x * 6 / 40, anchor.y * 5 / 30));
            }
            foreach (var tile in Rect(0, 0, 39, 29))
                Assert.Equal(quads.Min(q => Dist(tile, map.GetQuadrantAnchorPoint(q))), Dist(tile, map.GetTileAnchorPoint(tile)));
        }

        [Fact]
        public void SpanningTreeJoinsEveryAccessPointAtLeastLength()
        {
            var random = new System.Random(8);
            var points = Enumerable.Range(0, 15).Select(_ => new GridPosition(random.Next(1, 39), random.Next(1, 39))).Distinct().ToList();
            var triangulator = new DelaunayTriangulator(new GridPosition(40, 40));
            var tree = triangulator.GetMST(triangulator.GetDelaunay(points, 40, 40));

            // A tree over n distinct points has n - 1 lines, and every point appears as an end of
            // at least one of them.
            Assert.Equal(points.Count - 1, tree.Count);
            Assert.Equal(points.OrderBy(p => p), tree.SelectMany(l => new[] { l.a, l.b }).Distinct().OrderBy(p => p));
            // Prim over all pairs gives the same total length.
            double Len(GridPosition a, GridPosition b) => Math.Sqrt(MapUtils.GetDistanceSquared(a, b));
            var reached = new List<GridPosition> { points[0] };
            var best = 0.0;
            while (reached.Count < points.Count)
            {
                // Each round adds the unreached point closest to any reached point, which builds
                // the minimum spanning tree over all pairs. Its total must equal the tree's total
                // to 6 decimals.
                var next = points.Except(reached).SelectMany(p => reached.Select(r => (p, d: Len(p, r)))).MinBy(x => x.d);
                best += next.d;
                reached.Add(next.p);
            }
            Assert.Equal(best, tree.Sum(l => Len(l.a, l.b)), 6);

            // Two points make no triangle of their own: the tree is the one line between them.
            var pair = new[] { new GridPosition(3, 30), new GridPosition(20, 5) };
            // With two points the tree is the single sorted line between them.
            Assert.Equal(new[] { new GridLine(pair[0], pair[1]).Sort() }, triangulator.GetMST(triangulator.GetDelaunay(pair, 40, 40)));
        }

        [Fact]
        public void LinesAreRasterisedWithoutGaps()
        {
            var triangulator = new DelaunayTriangulator(new GridPosition(10, 10));
            var cells = new HashSet<GridPosition>();
            triangulator.GetLineGrids(new GridPosition(4, 2), new GridPosition(0, 0), cells);
            // The line is given from its far end back to the origin. Consecutive cells share a
            // side, so the run steps across before it steps up and never leaps diagonally.
            Assert.Equal(new[] { (0, 0), (1, 0), (1, 1), (2, 1), (3, 1), (3, 2), (4, 2) }, cells.Select(p => (p.x, p.y)).OrderBy(p => p));

            cells.Clear();
            triangulator.GetLineGrids(new GridPosition(0, 0), new GridPosition(1, 4), cells);
            // In the steep case the run steps up a column before it moves across, covering six
            // cells from (0, 0) to (1, 4).
            Assert.Equal(new[] { (0, 0), (0, 1), (0, 2), (1, 2), (1, 3), (1, 4) }, cells.Select(p => (p.x, p.y)).OrderBy(p => p));

            // Width 2 adds copies shifted by -1; a copy with an end off the map is left out.
            cells.Clear();
            triangulator.GetLineGrids(new GridPosition(0, 5), new GridPosition(3, 5), cells, 2);
            // Width 2 adds a copy of the line on row 4, one step lower. The result is sorted by
            // row, then column.
            Assert.Equal(new[] { (0, 4), (1, 4), (2, 4), (3, 4), (0, 5), (1, 5), (2, 5), (3, 5) }, cells.Select(p => (p.x, p.y)).OrderBy(p => p.Item2).ThenBy(p => p.Item1));
        }
    }
}
