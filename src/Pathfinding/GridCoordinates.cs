namespace Assets.Scripts.Pathfinding
{
    /// <summary>
    /// A grid cell. It is a class so GridHelper.ToGrid can return null, but two instances with the
    /// same X and Y are equal and hash alike, as HashSet lookups and path searches need.
    /// </summary>
    public class GridCoordinates
    {
        public GridCoordinates()
        {
        }

        public GridCoordinates(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as GridCoordinates;
            return other != null && other.X == X && other.Y == Y;
        }

        public override int GetHashCode()
        {
            return X * GridDimensions.Y_MAX + Y;
        }
    }
}
