using System.Collections.Generic;
using System.Linq;

namespace DelaunayVoronoi
{
    /// <summary>
    /// Bowyer-Watson triangulation inside an area from (0, 0) to (maxX, maxY). It starts from one
    /// helper triangle far outside the area, and the triangles that use a helper point stay in the
    /// result, so callers drop them by testing for vertices outside the area.
    /// </summary>
    public class Delaunay
    {
        private double maxX;
        private double maxY;

        /// <summary>
        /// Sets the area and returns amount random points inside it, drawn from UnityEngine.Random.
        /// </summary>
        public IEnumerable<Point> GeneratePoints(int amount, double maxX, double maxY)
        {
            this.maxX = maxX;
            this.maxY = maxY;
            var points = new List<Point>();
            for (int i = 0; i < amount; i++)
            {
                points.Add(new Point(UnityEngine.Random.value * maxX, UnityEngine.Random.value * maxY));
            }
            return points;
        }

        /// <summary>
        /// Adds the points one by one: the triangles whose circumcircle holds the new point are
        /// removed, and the hole is filled by joining its outline to the point. Every point must lie
        /// inside the area; the same point given twice is not supported.
        /// </summary>
        public IEnumerable<Triangle> BowyerWatson(IEnumerable<Point> points)
        {
            var triangulation = new HashSet<Triangle> { GetHelperTriangle() };
            foreach (var point in points)
            {
                var badTriangles = triangulation.Where(t => t.IsPointInsideCircumcircle(point)).ToList();
                // Edges seen once lie on the outline of the hole; edges seen twice are inside it.
                var edgeCounts = new Dictionary<Edge, int>();
                foreach (var triangle in badTriangles)
                {
                    triangulation.Remove(triangle);
                    for (int i = 0; i < 3; i++)
                    {
                        var edge = new Edge(triangle.Vertices[i], triangle.Vertices[(i + 1) % 3]);
                        edgeCounts[edge] = edgeCounts.TryGetValue(edge, out var count) ? count + 1 : 1;
                    }
                }
                foreach (var edge in edgeCounts.Where(e => e.Value == 1))
                {
                    triangulation.Add(new Triangle(edge.Key.Point1, edge.Key.Point2, point));
                }
            }

            LinkNeighbors(triangulation);
            return triangulation;
        }

        /// <summary>
        /// A right triangle whose corner lies ten area sizes below and left of the area, with legs
        /// long enough that the whole area lies well inside it. Its corners are whole numbers, so
        /// the in-circle test stays exact for whole-number points.
        /// </summary>
        private Triangle GetHelperTriangle()
        {
            double size = System.Math.Ceiling(System.Math.Max(1, System.Math.Max(maxX, maxY)));
            double margin = 10 * size;
            double leg = 2 * size + 3 * margin;
            return new Triangle(new Point(-margin, -margin), new Point(leg - margin, -margin), new Point(-margin, leg - margin));
        }

        private static void LinkNeighbors(HashSet<Triangle> triangulation)
        {
            var byVertex = new Dictionary<Point, List<Triangle>>();
            foreach (var triangle in triangulation)
            {
                foreach (var v in triangle.Vertices)
                {
                    if (!byVertex.TryGetValue(v, out var list))
                        byVertex[v] = list = new List<Triangle>();
                    list.Add(triangle);
                }
            }
            foreach (var triangle in triangulation)
            {
                triangle.neighbors = triangle.Vertices.SelectMany(v => byVertex[v])
                    .Where(t => t != triangle && t.SharesEdgeWith(triangle)).Distinct().ToList();
            }
        }
    }
}
