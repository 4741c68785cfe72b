/*
 * Describes an axis-aligned rectangle of grid cells from two corners and derives the other two. Y
 * grows upward, so the top row has the larger Y.
 */
namespace Assets.Scripts.Pathfinding
{
    public class GridBounds
    {
        public GridBounds(GridCoordinates topLeft, GridCoordinates bottomRight)
        {
            TopLeft = topLeft;
            BottomRight = bottomRight;
            TopRight = new GridCoordinates(BottomRight.X, TopLeft.Y);
            BottomLeft = new GridCoordinates(TopLeft.X, BottomRight.Y);
        }

        public GridCoordinates TopLeft
        {
            get;
            private set;
        }

        public GridCoordinates BottomRight
        {
            get;
            private set;
        }

        public GridCoordinates TopRight
        {
            get;
            private set;
        }

        public GridCoordinates BottomLeft
        {
            get;
            private set;
        }

        public bool Contains(GridCoordinates gc)
        {
            // Inclusive on all edges: with TopLeft (2, 10) and BottomRight (6, 4), both (2, 10)
            // and (6, 4) count as inside.
            return TopLeft.X <= gc.X && gc.X <= TopRight.X &&
                   BottomLeft.Y <= gc.Y && gc.Y <= TopLeft.Y;
        }
    }
}
