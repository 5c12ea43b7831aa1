/*
 * Describes a map of SizeX by SizeY tiles split into a QuadrantCount grid of quadrants, where
 * tiles and quadrants each report an anchor point and an integer biome.
 */
namespace Infrastructure
{
    public interface IVoronoiMap
    {
        int SizeX { get; }
        int SizeY { get; }
        GridPosition QuadrantCount { get; }

        GridPosition GetTileAnchorPoint(GridPosition tile);
        GridPosition GetQuadrantAnchorPoint(GridPosition quadrant);
        int GetQuadrantBiome(GridPosition quadrant);
        GridPosition GetTileAnchorQuadrant(GridPosition tile);
        GridPosition GetTileAnchorQuadrant(int x, int y);
        int GetTileBiome(GridPosition tile);
        int GetTileBiome(int x, int y);
    }
}
