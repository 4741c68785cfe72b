/*
 * Finds a walking route between two world positions on a grid. Both positions are converted to
 * grid cells, then the search grows out from the start: each round takes the open cell with the
 * lowest score, which is only the Manhattan estimate to the target, and opens its horizontal
 * neighbours and the extra cells listed in its CellAccessiblityInfo. Each opened cell remembers
 * the cell it came from, so once the target is taken the route is rebuilt by following these links
 * back to the start. An unwalkable or unreached target gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Pathfinding {
    public class GameGrid : GameGridBase, IPath {

        /// <summary>
        /// Search node holding a waypoint, its score and the node it was reached from; the chain of
        /// parents is what the finished path is rebuilt from.
        /// </summary>
        private class PathData : IComparable<PathData> {

            /// <summary>
            /// Set once when the node is created; an open node is never rescored or given a new
            /// parent.
            /// </summary>
            private readonly int _pathScore;

            public PathData(Waypoint waypoint, int pathScore, PathData parent = null) {
                Waypoint = waypoint;
                _pathScore = pathScore;
                Parent = parent;
            }

            /// <summary>
            /// The lower score compares as smaller, so Min() picks the node with the lowest
            /// heuristic score, the one nearest the target.
            /// </summary>
            public int CompareTo(PathData other) {
                return _pathScore - other._pathScore;
            }

            public Waypoint Waypoint { get; private set; }
            public PathData Parent { get; private set; }
        }

        public WalkingPath BuildPath(Vector3 fromPosition, Vector3 toPosition) {
            var from = GridHelper.ToGrid(fromPosition);
            var to = GridHelper.ToGrid(toPosition);
            // The target cell is checked up front, so an unwalkable target fails without any
            // search.
            if (!GetCell(to).CanWalk) {
                return null;
            }
            List<PathData> avaliableCells = new List<PathData>();
            List<PathData> choosenCells = new List<PathData>();
            // The start is accepted even if its own cell is not walkable, with score 0 and a false
            // flag, the same value non-portal moves get below.
            avaliableCells.Add(new PathData(new Waypoint(from, false), 0));
            do {
                // Min and Remove both scan the open list, so each round costs time linear in its
                // size.
                PathData currentCell = avaliableCells.Min();
                avaliableCells.Remove(currentCell);
                choosenCells.Add(currentCell);
                // Leaving here makes the target the last chosen node, which the check after the
                // loop relies on.
                if (currentCell.Waypoint.Coordinates.Equals(to)) {
                    break;
                }
                var neighbourCoordinates = new List<GridCoordinates>();
                neighbourCoordinates.Add(new GridCoordinates(currentCell.Waypoint.Coordinates.X + 1, currentCell.Waypoint.Coordinates.Y));
                neighbourCoordinates.Add(new GridCoordinates(currentCell.Waypoint.Coordinates.X - 1, currentCell.Waypoint.Coordinates.Y));
                // Vertical and other non-adjacent moves come only from the current cell's
                // AvaliableCells; no up or down step is added on its own.
                neighbourCoordinates.AddRange(GetCell(currentCell.Waypoint.Coordinates).AvaliableCells);
              
                foreach (var destinationPoint in neighbourCoordinates) {
                    // Candidates outside 0 to X_MAX - 1 and 0 to Y_MAX - 1 are dropped before any
                    // cell lookup.
                    if (destinationPoint.Y < 0 ||
                        destinationPoint.X < 0 ||
                        destinationPoint.Y >= GridDimensions.Y_MAX ||
                        destinationPoint.X >= GridDimensions.X_MAX) {
                        continue;
                    }
                    EWalkingStatus walkingStatus = canWalk(currentCell.Waypoint.Coordinates, destinationPoint);
                    // Chosen cells are never reopened, which keeps the search from looping.
                    if (walkingStatus == EWalkingStatus.No ||
                        choosenCells.Find(c => c.Waypoint.Coordinates.Equals(destinationPoint)) != null) {
                        continue;
                    }
                    // A cell already open keeps its first parent and score; a later approach does
                    // not replace them.
                    if (avaliableCells.Find(c => c.Waypoint.Coordinates.Equals(destinationPoint)) == null) {
                        var score = pathScore(destinationPoint, to);
                        var point = new Waypoint(destinationPoint, walkingStatus == EWalkingStatus.Portal);
                        avaliableCells.Add(new PathData(point, score, currentCell));
                    }
                }
            } while (avaliableCells.Any());
            var resultWaypoints = new List<Waypoint>();
            // If the open list ran out first, the last chosen cell is some other cell and the
            // method returns null.
            var destinationCell = choosenCells.Last();
            if (!to.Equals(destinationCell.Waypoint.Coordinates)) {
                return null;
            }
            // Follows parents from the target back to the start, whose parent is null; e.g. start
            // A, then B, then target C collects C, B, A, and Reverse gives A, B, C.
            do {
                resultWaypoints.Add(destinationCell.Waypoint);
                destinationCell = destinationCell.Parent;
            } while (destinationCell != null);
            resultWaypoints.Reverse();
            return new WalkingPath(resultWaypoints, toPosition);
        }

        /// <summary>
        /// Manhattan distance times 10; e.g. from (2,3) to (5,1) gives 10 * (3 + 2) = 50.
        /// </summary>
        private int pathScore(GridCoordinates from, GridCoordinates to) {
            return 10 * (Math.Abs(from.X - to.X) + Math.Abs(from.Y - to.Y));
        }

        private enum EWalkingStatus {
            No,
            Step,
            Portal,
        }

        /// <summary>
        /// Returns No if the target cell is unwalkable, Step for a one-column move within a row,
        /// Portal if the source lists the target among its AvaliableCells, and No otherwise.
        /// </summary>
        private EWalkingStatus canWalk(GridCoordinates from, GridCoordinates to) {
            CellAccessiblityInfo toInfo = GetCell(to);
            if (!toInfo.CanWalk) {
                return EWalkingStatus.No;
            }
            // Step is checked before the portal list, so a listed horizontal neighbour still
            // counts as a step.
            if ((from.Y == to.Y) && Math.Abs(from.X - to.X) == 1) {
                return EWalkingStatus.Step;
            }
            CellAccessiblityInfo fromInfo = GetCell(from);
            return fromInfo.AvaliableCells.Contains(to) ? EWalkingStatus.Portal : EWalkingStatus.No;
        }
    }
}
