/*
 * Moves a character view along a WalkingPath one call at a time; each PerformStep advances toward
 * the current waypoint and returns true once every point has been passed. For ordinary waypoints,
 * the view steps horizontally until its bounds reach the target x. Portal waypoints instead run a
 * three-phase sequence of fade out, jump and fade in, each phase timed by its own GameTimer.
 * Progress lives in _destinationIndex and the teleport phase, so one instance serves one path from
 * start to end.
 */
using UnityEngine;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Utility;

namespace Assets.Scripts.AI.Common
{
    public class PathWalker
    {
        private const float PORTAL_TRAVEL_TIME = 0.4f;
        private const float APPEAR_TIME = 0.6f;

        private readonly ITimeService _timeService;
        private readonly ICharacterView _characterView;

        private readonly WalkingPath _path;

        /// <summary>
        /// Starts at 1 because point 0 is treated as where the character already stands.
        /// </summary>
        private int _destinationIndex = 1;

        private GameTimer _portalMovementTimer;
        private ETeleportState _currentTeleportState;
        private string _rememberAnimation;

        public PathWalker(ITimeService timeService, ICharacterView characterView, WalkingPath path)
        {
            _timeService = timeService;
            _characterView = characterView;
            _path = path;
        }

        public bool PerformStep()
        {
            if (isArrivedToFinalDestination())
            {
                return true;
            }

            var destinationWaypoint = getDestinationWaypoint();
            if (destinationWaypoint.PortalPoint)
            {
                return processPortalPoint(destinationWaypoint);
            }

            return processRegularPoint(destinationWaypoint);
        }

        private bool processPortalPoint(Waypoint destinationWaypoint)
        {
            // A timer is created only when a phase begins and is cleared when the phase ends, so
            // the next call starts the next phase's timer.
            if (_portalMovementTimer == null)
            {
                switch (_currentTeleportState)
                {
                    case ETeleportState.Hide:
                    case ETeleportState.Show:
                        {
                            _characterView.PlayAnimation(AnimationStates.IDLE);
                            _portalMovementTimer = new GameTimer(_timeService, APPEAR_TIME);
                        }
                        break;

                    case ETeleportState.Teleport:
                        {
                            _portalMovementTimer = new GameTimer(_timeService, PORTAL_TRAVEL_TIME);
                        }
                        break;
                }
            }

            _portalMovementTimer.Update();
            // Hide sets opacity to this ratio and Show sets it to the complement; either phase
            // ends once the ratio drops to zero or below.
            var fractionLeft = _portalMovementTimer.GetCurrentTime() / APPEAR_TIME; 
            switch (_currentTeleportState)
            {
                case ETeleportState.Hide:
                    {
                        _characterView.SetOpacity(fractionLeft);
                    } 
                    break;

                case ETeleportState.Show:
                    {
                        _characterView.SetOpacity(1.0f - fractionLeft);
                    } 
                    break;
            }

            if (fractionLeft <= 0.0f)
            {
                _portalMovementTimer = null;
                // After the Show phase the portal waypoint counts as reached: the index advances,
                // walking resumes, and the phase resets to Hide for the next portal.
                if (_currentTeleportState >= ETeleportState.Show)
                {
                    _destinationIndex++;
                    _currentTeleportState++;
                    _characterView.PlayAnimation(AnimationStates.WALK);
                    _currentTeleportState = ETeleportState.Hide;
                    return isArrivedToFinalDestination();
                }

                if (_currentTeleportState == ETeleportState.Teleport)
                {
                    // The jump itself happens at the end of the Teleport phase, while the view is
                    // hidden.
                    _characterView.TeleportToWaypoint(destinationWaypoint);
                }

                _currentTeleportState++;
            }

            return false;
        }

        private bool processRegularPoint(Waypoint destinationWaypoint)
        {
            var currentDestination = 0.0f;
            if (processingLastPoint())
            {
                // The last point uses the path's exact final x instead of a waypoint position.
                currentDestination = _path.FinalPoint.x;
            }
            else
            {
                var pos = GridHelper.ToWorld(destinationWaypoint.Coordinates);
                // Every other waypoint targets 26 units right of its cell's world x; for example,
                // a cell at x 100 gives 126.
                currentDestination = pos.x + 26.0f;
            }

            _characterView.StepToWaypoint(currentDestination);
            if (isArrived(currentDestination))
            {
                _destinationIndex++;
                return isArrivedToFinalDestination();
            }

            return false;
        }

        private Waypoint getDestinationWaypoint()
        {
            return _path.Points[_destinationIndex];
        }

        /// <summary>
        /// Arrival is judged by the leading edge of the bounds: min.x when moving left and max.x
        /// when moving right. For example, heading right to 126, the character arrives once max.x
        /// is 126 or more.
        /// </summary>
        private bool isArrived(float xDestination)
        {
            var direction = getDirectionToNextPoint(xDestination);
            if (direction == EDirection.Left)
            {
                return _characterView.Bounds.min.x <= xDestination;
            }

            return _characterView.Bounds.max.x >= xDestination;
        }

        private bool isArrivedToFinalDestination()
        {
            return _destinationIndex >= _path.Points.Count;
        }

        private EDirection getDirectionToNextPoint(float xDestination)
        {
            var direction = xDestination - _characterView.Position.x;
            // A zero difference counts as Left.
            return direction <= 0.0f ? EDirection.Left : EDirection.Right;
        }

        private bool processingLastPoint()
        {
            return _destinationIndex == _path.Points.Count - 1;
        }

        private enum ETeleportState
        {
            Hide,
            Teleport,
            Show
        }
    }
}
