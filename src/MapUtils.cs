namespace Infrastructure
{
    /// <summary>
    /// Distances, bounds checks and nearest points on the tile grid.
    /// </summary>
    public static class MapUtils
    {
        public static int GetDistanceSquared(GridPosition a, GridPosition b)
        {
            var dx = a.x - b.x;
            var dy = a.y - b.y;
            return dx * dx + dy * dy;
        }

        public static float GetDistanceSquared(WorldPosition a, WorldPosition b)
        {
            return GetDistanceSquared(a.x, a.y, b.x, b.y);
        }

        public static float GetDistanceSquared(float ax, float ay, float bx, float by)
        {
            var dx = ax - bx;
            var dy = ay - by;
            return dx * dx + dy * dy;
        }

        public static bool IsInBounds(GridPosition pos, GridPosition size)
        {
            return IsInBounds(pos.x, pos.y, size.x, size.y);
        }

        public static bool IsInBounds(int x, int y, int sizeX, int sizeY)
        {
            return x >= 0 && y >= 0 && x < sizeX && y < sizeY;
        }

        public static bool IsInBounds<T>(int x, int y, T[,] map)
        {
            return IsInBounds(x, y, map.GetLength(0), map.GetLength(1));
        }

        /// <summary>
        /// The tile of the footprint botLeft..topRight (both inclusive) nearest to x, y.
        /// </summary>
        public static GridPosition GetClosestPosition(int x, int y, GridPosition botLeft, GridPosition topRight)
        {
            return new GridPosition(System.Math.Clamp(x, botLeft.x, topRight.x), System.Math.Clamp(y, botLeft.y, topRight.y));
        }

        /// <summary>
        /// The point of the footprint's area nearest to pos. The area runs from the bottom-left
        /// corner of botLeft to the top-right corner of topRight, so a point inside is returned
        /// as is.
        /// </summary>
        public static WorldPosition GetClosestWorldPosition(GridPosition botLeft, GridPosition topRight, WorldPosition pos)
        {
            return new WorldPosition(System.Math.Clamp(pos.x, botLeft.x, topRight.x + 1), System.Math.Clamp(pos.y, botLeft.y, topRight.y + 1));
        }
    }
}
