namespace DelaunayVoronoi
{
    /// <summary>
    /// A segment between two points. The direction does not count: (a, b) equals (b, a) and both
    /// give the same hash.
    /// </summary>
    public class Edge
    {
        public Point Point1 { get; }
        public Point Point2 { get; }

        public Edge(Point point1, Point point2)
        {
            Point1 = point1;
            Point2 = point2;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Edge other))
                return false;
            return (Point1.Equals(other.Point1) && Point2.Equals(other.Point2))
                || (Point1.Equals(other.Point2) && Point2.Equals(other.Point1));
        }

        public override int GetHashCode()
        {
            // A sum does not depend on the order of the two points.
            return Point1.GetHashCode() + Point2.GetHashCode();
        }
    }
}
