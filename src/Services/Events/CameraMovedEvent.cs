/*
 * CameraService.Tick sends this with the camera's new position on each tick it moves.
 */
using UnityEngine;

namespace Assets.Scripts.Services.Events
{
    public class CameraMovedEvent
    {
        public CameraMovedEvent(Vector3 position)
        {
            Position = position;
        }

        public Vector3 Position { get; }
    }
}
