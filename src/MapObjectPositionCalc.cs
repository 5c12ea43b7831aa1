/*
 * Computes the tile footprint of a rectangular map object from a world center, a size in tiles and
 * a rotation. The constructor derives everything once, and the query methods clamp other positions
 * to the resulting rectangle through MapUtils.
 */
using System.Collections.Generic;

namespace Infrastructure
{
    public class MapObjectPositionCalc
    {
        public WorldPosition center;
        public GridPosition botLeft;
        public GridPosition topRight;
        public GridPosition size;

        public List<GridPosition> gridPositions;

        public MapObjectPositionCalc(WorldPosition worldCenter, GridPosition size, int rotation, bool snap)
        {
            // Odd rotation values are quarter turns that swap width and height, so a 3x2 object
            // with rotation 1 or 3 occupies 2x3 tiles.
            if (rotation % 2 != 0)
            {
                size = new GridPosition(size.y, size.x);
            }
            if (snap)
            {
                // Even spans snap their center to a tile corner and odd spans to a tile center, so
                // both edges land on tile borders.
                float cx = size.x % 2 == 0 ? worldCenter.ToClosestGridCorner().x : worldCenter.ToGridPosition().ToWorldCenter().x;
                float cy = size.y % 2 == 0 ? worldCenter.ToClosestGridCorner().y : worldCenter.ToGridPosition().ToWorldCenter().y;

                center = new WorldPosition(
                    cx, cy
                );
            }
            else
            {
                center = worldCenter;
            }
            this.size = size;

            WorldPosition worldSize = size.ToWorldPosition();
            botLeft = new WorldPosition(center.x - worldSize.x / 2.0f, center.y - worldSize.y / 2.0f).ToGridPosition();
            // Bounds are inclusive: a 2x3 footprint gives topRight = botLeft + (1, 2) and six
            // entries in gridPositions.
            topRight = new GridPosition(botLeft.x + size.x - 1, botLeft.y + size.y - 1);

            gridPositions = new List<GridPosition>();
            for (int x = botLeft.x; x <= topRight.x; x++)
            {
                for (int y = botLeft.y; y <= topRight.y; y++)
                {
                    gridPositions.Add(new GridPosition(x, y));
                }
            }
        }

        public GridPosition GetClosestPosition(GridPosition other)
        {
            return GetClosestPosition(other.x, other.y);
        }

        public GridPosition GetClosestPosition(int otherX, int otherY)
        {
            return MapUtils.GetClosestPosition(otherX, otherY, botLeft, topRight);
        }

        public WorldPosition GetClosestWorldPosition(WorldPosition other)
        {
            return MapUtils.GetClosestWorldPosition(botLeft, topRight, other);
        }
    }
}
