namespace Infrastructure
{
    /// <summary>
    /// Neighbour steps on the tile grid.
    /// </summary>
    public static class MapSearcher
    {
        /// <summary>
        /// The four direct steps, at their direction index: 0 up, 1 right, 2 down, 3 left (the
        /// order of Utils.GetPositionFromDirectionIndex).
        /// </summary>
        public static readonly GridPosition[] directNeighbors =
        {
            new GridPosition(0, 1), new GridPosition(1, 0), new GridPosition(0, -1), new GridPosition(-1, 0)
        };

        /// <summary>
        /// The direction index of a direct step; any other step gives -1.
        /// </summary>
        public static int GridPositionToDirection(GridPosition step)
        {
            return System.Array.IndexOf(directNeighbors, step);
        }
    }
}
