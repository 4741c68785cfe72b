/*
 * Pairs a list of grid waypoints with the exact world point where the walk should end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Pathfinding
{
    public class WalkingPath
    {
        public WalkingPath(List<Waypoint> points, Vector3 finalPoint)
        {
            Points = points;
            FinalPoint = finalPoint;
        }

        public List<Waypoint> Points
        {
            get;
            private set;
        }

        public Vector3 FinalPoint;
    }
}
