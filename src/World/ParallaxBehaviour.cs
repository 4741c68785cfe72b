/*
 * Moves background layers in proportion to how far the camera has travelled from its position at
 * injection time. On each CameraMovedEvent, layer i is placed at the camera offset scaled by
 * SHIFTS_X[i] and SHIFTS_Y[i], in local coordinates.
 */
using System;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.World
{
    public class ParallaxBehaviour : MonoBehaviour
    {
        #region Data

        public System.Collections.Generic.List<GameObject> Layers;

        /// <summary>
        /// One factor per layer index, so Layers may hold at most four entries; the last layer gets
        /// no vertical shift.
        /// </summary>
        float[] SHIFTS_X = new[] { 0.9f, 0.6f, 0.4f, 0.2f };
        float[] SHIFTS_Y = new[] { 0.9f, 0.6f, 0.4f, 0.0f };

        private Vector3 _cameraStartPosition;

        private CameraService _cameraService;
        private EventService _eventService;

        private SubscriptionHolder _subscriptions;


        #endregion

        #region Methods

        [Inject]
        public void Inject(CameraService cameraService, EventService eventService)
        {
            _cameraService = cameraService;
            _eventService = eventService;

            _cameraStartPosition = _cameraService.CurrentPosition;
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<CameraMovedEvent>(handleCameraMoved);
        }

        private bool handleCameraMoved(CameraMovedEvent e)
        {
            Vector3 delta = e.Position - _cameraStartPosition;

            for (int i = 0; i < Layers.Count; i++)
            {
                // For example, a camera offset of (10, 5) puts layer 1 at (6, 3).
                Layers[i].transform.localPosition = new Vector3(delta.x * SHIFTS_X[i], delta.y * SHIFTS_Y[i], 0);
            }

            return true;
        }
        #endregion
    }
}
