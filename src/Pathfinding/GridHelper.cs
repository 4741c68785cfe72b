/*
 * Converts between world positions and grid cells.
 */
using UnityEngine;

namespace Assets.Scripts.Pathfinding
{
    public static class GridHelper
    {
        public static GridCoordinates ToGrid(Vector3 v)
        {
            return ToGrid(v.x, v.y);
        }
        
        public static GridCoordinates ToGrid(float x, float y)
        {
            // Truncation puts x = 130 into cell 2 (130 / 52 = 2.5). Positions left of or below
            // ZERO_POINT give null.
            var cellX = (x - GridDimensions.ZERO_POINT.x) / GridDimensions.X_SIZE;
            var cellY = (y - GridDimensions.ZERO_POINT.y) / GridDimensions.Y_SIZE;
            if (cellX < 0 || cellY < 0)
            {
                return null;
            }
            return new GridCoordinates((int)cellX, (int)cellY);
        }

        public static Vector3 ToWorld(GridCoordinates gc)
        {
            // Returns the cell's lower-left world corner, with z fixed at 0.
            return new Vector3(gc.X * GridDimensions.X_SIZE, gc.Y * GridDimensions.Y_SIZE, 0);
        }
	}
}
