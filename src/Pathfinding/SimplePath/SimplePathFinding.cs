using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Pathfinding.SimplePath
{
    public class SimplePathFinding : IPath
    {
        public SimplePathFinding()
        {
            
        }

        /// <summary>
        /// Builds one ground waypoint per whole cell of horizontal distance, plus one, from the
        /// start's cell on; only X is set, Y and target height are ignored.
        /// </summary>
        public WalkingPath BuildPath(Vector3 from, Vector3 to)
        {
            List<Waypoint> points = new List<Waypoint>();
            float distance = Mathf.Abs(to.x - from.x);
            //count points
            int pointsCount = (int) ((distance - distance % GridDimensions.X_SIZE) / GridDimensions.X_SIZE) + 1;
            
            int direction = 1; //to the right
            if (to.x < from.x)
            {
                direction = -1;
            }
            for (int i = 0; i < pointsCount; i++)
            {
                var coordinates = new GridCoordinates
                {
                    X = Mathf.FloorToInt(from.x/GridDimensions.X_SIZE) + i*direction
                };

                points.Add(new Waypoint(coordinates, false)); //ground point
            }
            
            //fix 1-point paths
            if (pointsCount == 1 && !points[0].PortalPoint)
            {
                points.Add(points[0]);
            }
            

            return new WalkingPath(points, to);
        }
    }
}
