/*
 * World units per grid cell, the grid's width and height in cells, and the world point at cell (0,
 * 0).
 */
using UnityEngine;

namespace Assets.Scripts.Pathfinding
{
    public static class GridDimensions
    {
        public const int X_SIZE = 52;
        public const int Y_SIZE = 52;
        public const int X_MAX = 57;
        public const int Y_MAX = 23;
        public readonly static Vector2 ZERO_POINT = new Vector2(0, 0);
    }
}
