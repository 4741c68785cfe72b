/*
 * One step of a path: a grid cell plus a flag that tells whether the step belongs to a portal
 * rather than to ground.
 */
namespace Assets.Scripts.Pathfinding
{
    public class Waypoint
    {
        public Waypoint(GridCoordinates coordinates, bool portalPoint)
        {
            Coordinates = coordinates;
            PortalPoint = portalPoint;
        }

        public GridCoordinates Coordinates
        {
            get;
            private set;
        }

        public bool PortalPoint
        {
            get;
            private set;
        }
    }
}
