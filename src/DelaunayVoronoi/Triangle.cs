using System.Collections.Generic;

namespace DelaunayVoronoi
{
    /// <summary>
    /// A triangle of a triangulation. Vertices are kept counter-clockwise. The triangles sharing an
    /// edge with it are filled in by Delaunay.BowyerWatson.
    /// </summary>
    public class Triangle
    {
        public Point[] Vertices { get; }
        public Point Circumcenter { get; }
        public IEnumerable<Triangle> TrianglesWithSharedEdge => neighbors;

        internal List<Triangle> neighbors = new List<Triangle>();

        public Triangle(Point a, Point b, Point c)
        {
            // A clockwise triple is turned around, so the in-circle test has a fixed sign.
            Vertices = Cross(a, b, c) >= 0 ? new[] { a, b, c } : new[] { a, c, b };
            Circumcenter = GetCircumcenter(a, b, c);
        }

        /// <summary>
        /// True when p lies strictly inside the circle through the three vertices. Points on the
        /// circle do not count, so four points on one circle keep the triangle.
        /// </summary>
        internal bool IsPointInsideCircumcircle(Point p)
        {
            double ax = Vertices[0].X - p.X, ay = Vertices[0].Y - p.Y;
            double bx = Vertices[1].X - p.X, by = Vertices[1].Y - p.Y;
            double cx = Vertices[2].X - p.X, cy = Vertices[2].Y - p.Y;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                - (bx * bx + by * by) * (ax * cy - cx * ay)
                + (cx * cx + cy * cy) * (ax * by - bx * ay);
            return det > 0;
        }

        internal bool SharesEdgeWith(Triangle other)
        {
            var shared = 0;
            foreach (var v in Vertices)
            {
                if (System.Array.IndexOf(other.Vertices, v) >= 0)
                    shared++;
            }
            return shared == 2;
        }

        private static double Cross(Point a, Point b, Point c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>
        /// Three points on one line have no circumcenter; the result is then not a number.
        /// </summary>
        private static Point GetCircumcenter(Point a, Point b, Point c)
        {
            double d = 2 * Cross(a, b, c);
            double bx = b.X - a.X, by = b.Y - a.Y;
            double cx = c.X - a.X, cy = c.Y - a.Y;
            double b2 = bx * bx + by * by;
            double c2 = cx * cx + cy * cy;
            if (d == 0)
                return new Point(double.NaN, double.NaN);
            return new Point(a.X + (cy * b2 - by * c2) / d, a.Y + (bx * c2 - cx * b2) / d);
        }
    }
}
