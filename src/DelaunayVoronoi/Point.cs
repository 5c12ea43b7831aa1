namespace DelaunayVoronoi
{
    /// <summary>
    /// A point of the plane. Points with the same coordinates are equal.
    /// </summary>
    public class Point
    {
        public double X { get; }
        public double Y { get; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            return obj is Point other && other.X == X && other.Y == Y;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() * 19391 + Y.GetHashCode();
        }
    }
}
