/*
 * Holds a fixed-size grid of per-cell walkability and link data and fills it from the scene.
 * BuildPathInformation reads tagged ground colliders to mark walkable cells, then reads tagged
 * portal colliders to link cells to their destinations. Every method reaches cells through
 * GetCell, which maps an (x, y) pair onto one flat list. LinkCells and UnlinkCells edit both
 * cells' AvaliableCells, so each link reads both ways.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Pathfinding
{
    public class GameGridBase
    {
        private readonly List<CellAccessiblityInfo> _plainGrid;

        public GameGridBase()
        {
            // All X_MAX * Y_MAX (57 * 23 = 1311) slots are filled up front, so GetCell can index
            // directly for in-range coordinates.
            _plainGrid = new List<CellAccessiblityInfo>(GridDimensions.X_MAX * GridDimensions.Y_MAX);
            for (int i = 0; i < GridDimensions.X_MAX * GridDimensions.Y_MAX; i++)
            {
                _plainGrid.Add(new CellAccessiblityInfo());
            }
        }

        public CellAccessiblityInfo GetCell(int x, int y)
        {

            // An x or y at or beyond its maximum gives null instead of an index exception.
            if (x >= GridDimensions.X_MAX || y >= GridDimensions.Y_MAX)
            {
                return null;
            }
            // Column-major layout: each x owns Y_MAX consecutive slots, so (2, 5) maps to 23 * 2 +
            // 5 = 51.
            int listIndex = GridDimensions.Y_MAX * x + y;
            CellAccessiblityInfo info = _plainGrid[listIndex];
            // A slot that has been set to null is refilled with a fresh cell, so a caller never
            // gets null for in-range coordinates.
            if (info == null)
            {
                info = new CellAccessiblityInfo();
                _plainGrid[listIndex] = info;
            }
            return info;
        }

        public CellAccessiblityInfo GetCell(GridCoordinates coords)
        {
            return GetCell(coords.X, coords.Y);
        }

        public void LinkCells(int x1, int y1, int x2, int y2)
        {
            //cell 1 can give cell 2
            CellAccessiblityInfo c1 = GetCell(x1, y1);
            //cell 2 can give cell 1
            CellAccessiblityInfo c2 = GetCell(x2, y2);
            // Each cell gets the other's coordinates, so the link works in both directions.
            c1.AvaliableCells.Add(new GridCoordinates(x2, y2));
            c2.AvaliableCells.Add(new GridCoordinates(x1, y1));
	    }

        public void UnlinkCells(int x1, int y1, int x2, int y2)
        {
            //cell 1 can give cell 2
            CellAccessiblityInfo c1 = GetCell(x1, y1);
            //cell 2 can give cell 1
            CellAccessiblityInfo c2 = GetCell(x2, y2);
            // Entries are matched by X and Y values rather than by reference, so the coordinate
            // objects created in LinkCells are still found.
            c1.AvaliableCells.RemoveWhere(gc => gc.X == x2 && gc.Y == y2);
            c2.AvaliableCells.RemoveWhere(gc => gc.X == x1 && gc.Y == y1);
		}



        public void BuildPathInformation()
        {
            // Ground cells are marked first and portal links are added after; both passes find
            // their objects by tag in the loaded scene.
            processGround(UnityEngine.GameObject.FindGameObjectsWithTag(ObjectTags.PATH_GROUND));
            processPortals(UnityEngine.GameObject.FindGameObjectsWithTag(ObjectTags.PATH_PORTAL));
        }


        //marks all ground cells as walkable in the game grid
        private void processGround(UnityEngine.GameObject[] objects)
        {
            foreach (UnityEngine.GameObject gameObject in objects)
            {
                UnityEngine.BoxCollider2D collider = gameObject.GetComponent<UnityEngine.BoxCollider2D>();
                //leftmost (closest to zero) and highet (closest to upper bounds) point
                GridCoordinates left = GridHelper.ToGrid(collider.bounds.min.x, collider.bounds.max.y);
                //calculate how many points the ground takes (relative to grid)
                int count = (int)((collider.bounds.max.x - collider.bounds.min.x) / GridDimensions.X_SIZE);
                // The row comes from the collider's top edge. Because the count is truncated,
                // ground 156 units wide covers 3 cells starting at left.X, and ground 100 wide
                // covers 1.
                int y = left.Y;
                for (int i = left.X; i < count + left.X; i++)
                {
                    GetCell(i, y).CanWalk = true;
                }
            }
        }

        private void processPortals(UnityEngine.GameObject[] objects)
        {
            foreach (UnityEngine.GameObject gameObject in objects)
            {
                PortalBehaviour portal = gameObject.GetComponent<PortalBehaviour>();
                int xmin;
                int xCount;
                int y;
                getPortalDimensions(gameObject, out xmin, out xCount, out y);
                // Each cell the portal spans is linked to the middle cell of every endpoint. A
                // destination starting at x 10 and 3 cells wide gives 10 + 3 / 2 = 11.
                for (int i = xmin; i < xmin + xCount; i++)
                {
                    foreach (PortalBehaviour destination in portal.Endpoints)
                    {
                        //find the center of the destination portal
                        int destXmin;
                        int destXCount;
                        int destY;
                        getPortalDimensions(destination.gameObject, out destXmin, out destXCount, out destY);
                        LinkCells(i, y, destXmin + destXCount / 2, destY);
                    }
                }
            }
        }

        private static void getPortalDimensions(UnityEngine.GameObject obj, out int xmin, out int xcount, out int y)
        {
            UnityEngine.BoxCollider2D collider = obj.GetComponent<UnityEngine.BoxCollider2D>();
            // The row is taken at the collider's vertical center, while ground uses the top edge.
            GridCoordinates left = GridHelper.ToGrid(collider.bounds.min.x, collider.bounds.min.y + collider.bounds.size.y / 2);
            xcount = (int)((collider.bounds.max.x - collider.bounds.min.x) / GridDimensions.X_SIZE);
            if (xcount == 0)
            {
                xcount = 1; //portal cannot take up less than one grid cell
            }
            xmin = left.X;
            y = left.Y;
        }

        private void createDummyObject(GridCoordinates gc)
        {
            Factories.DummyFactory.Instance.Create(GridHelper.ToWorld(gc));
        }
	}
}
