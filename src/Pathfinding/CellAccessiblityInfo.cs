/*
 * Walkability of one grid cell plus the cells reachable from it beyond its horizontal neighbours;
 * the set starts empty and can be filled but not replaced.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Pathfinding {
    public class CellAccessiblityInfo {

        public CellAccessiblityInfo() {
            AvaliableCells = new HashSet<GridCoordinates>();
        }

        public bool CanWalk { get; set; }
        public HashSet<GridCoordinates> AvaliableCells { get; private set; }
    }
}
