/*
 * Turns screen-space gestures reported by InputService into game actions. Taps become touch events
 * and OnTouch messages, one-finger drags pan the camera, and pinches or the mouse wheel change the
 * orthographic size through CameraService. Screen points are mapped to the world through
 * Camera.main. Drag and pinch state is kept from the Begin call through the later Update and End
 * calls, so each gesture must start with Begin.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Town;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.Zones;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Services
{
    public class InputController
    {
        /// <summary>
        /// Factor applied per wheel step: with a size of 5, scrolling up gives 8 and scrolling down
        /// gives 3.125.
        /// </summary>
        private const float MOUSE_WHEEL_SCROLL_SPEED = 1.6f;

        private readonly CameraService _cameraService;

        private readonly EventService _eventService;
        private readonly SpellsPanelBehaviour _spellsPanel;

        /// <summary>
        /// Finger distance and orthographic size captured at pinch Begin; every later Zoom call
        /// scales against them.
        /// </summary>
        private float _startTouchMagnitude;
        private float _startTouchZoom;

        private GameObject _activeObject;
        private Vector3 _beginCameraPosition;

        public InputController(CameraService cameraService,
      EventService eventService,
      SpellsPanelBehaviour spellsPanel)
        {
            _cameraService = cameraService;
            _eventService = eventService;
            _spellsPanel = spellsPanel;
        }

        /// <summary>
        /// A touch over any UI element is reported with a null object and no world raycast, so UI
        /// taps never reach game objects underneath.
        /// </summary>
        public void Touch(Vector2 position)
        {
            if (isUiObjectTouched(position))
            {
                _eventService.SendMessage(new ObjectTouchedEvent(null, true, true));
                return;
            }

            Vector3 touchPosition = getWorldPoint(position);
            GameObject touchedObject = getTouchedObject(touchPosition);

            if (touchedObject != null)
            {
                // DontRequireReceiver means a hit object without an OnTouch method raises no
                // error.
                touchedObject.SendMessage("OnTouch", null, SendMessageOptions.DontRequireReceiver);
            }

            _eventService.SendMessage(new ObjectTouchedEvent(touchedObject, _spellsPanel.Casting, false));
        }

        private Vector3 getWorldPoint(Vector2 position)
        {
            // Only the ray origin is used; for an orthographic camera its x and y are the world
            // point under the screen position.
            return Camera.main.ScreenPointToRay(new Vector3(position.x, position.y, 0)).origin;
        }

        public void Move(EMovePhase phase, Vector2 startPosition, Vector2 position)
        {
            switch (phase)
            {
                case EMovePhase.Begin:
                    // The camera position at drag start is the fixed base. Each later step sets an
                    // absolute position from it rather than adding deltas.
                    _beginCameraPosition = _cameraService.DesiredPosition;
                    _cameraService.PhaseMoving = true;
                    break;

                case EMovePhase.Update:
                case EMovePhase.End:
                    if (_cameraService.EnablePtz == true)
                    {
                        // The shift is start minus current, so the camera moves opposite the
                        // finger: a drag two world units right puts DesiredPosition two units left
                        // of where it began.
                        Vector3 shift = getWorldPoint(startPosition) - getWorldPoint(position);
                        _cameraService.DesiredPosition = _beginCameraPosition + shift;
                    }

                    if (phase == EMovePhase.End)
                    {
                        _cameraService.PhaseMoving = false;
                    }

                    break;
            }
        }

        public void Zoom(EMovePhase phase, Vector2 position1, Vector2 position2)
        {
            if (phase == EMovePhase.Begin)
            {
                _startTouchMagnitude = (position1 - position2).magnitude;
                _startTouchZoom = Camera.main.orthographicSize;
            }

            float magnitude = (position1 - position2).magnitude;
            // Ratio of starting to current finger distance. Fingers moving from 200 to 400 pixels
            // apart give 0.5, which halves the size and zooms in.
            float multiplier = _startTouchMagnitude / magnitude;
            _cameraService.CurrentOrthographicSize = _startTouchZoom * multiplier;
        }

        public void ZoomByMouseWheel(float scroll)
        {
            if (scroll > 0)
            {
                _cameraService.CurrentOrthographicSize *= MOUSE_WHEEL_SCROLL_SPEED;
            }

            else if (scroll < 0)
            {
                _cameraService.CurrentOrthographicSize /= MOUSE_WHEEL_SCROLL_SPEED;
            }
        }

        public void BackButtonPressed()
        {
            _eventService.SendMessage(new UiMobileBackEvent());
        }

        private static bool isUiObjectTouched(Vector2 position)
        {
            var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = position;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            return results.Any();
        }

        private static GameObject getTouchedObject(Vector3 position)
        {
            Vector2 touchPosition = new Vector2(position.x, position.y);
            // Casts a one-unit ray upward from the point and keeps the first hit that carries any
            // of the four selectable components. Other colliders are ignored, and when no such hit
            // exists the result is null.
            RaycastHit2D[] hits = Physics2D.RaycastAll(touchPosition, Vector2.up, 1);

            RaycastHit2D interestingHit = hits
          .FirstOrDefault(c => c.collider.GetComponent<DefenceZoneSelectorBehaviour>() != null ||
                               c.collider.GetComponent<BattleZoneSectorBehaviour>() != null ||
                               c.collider.GetComponent<BattleZoneSpellBehaviour>() != null ||
                               c.collider.GetComponent<TownButton>() != null);

            return interestingHit == default(RaycastHit2D) ? null : interestingHit.collider.gameObject;
        }

        private string getMoveMessageId(EMovePhase phase)
        {
            return string.Format("OnMove{0}", phase);
        }

    }
}
