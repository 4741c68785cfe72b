/*
 * Polls Unity's touch input each frame and sorts it into taps, one-finger drags and two-finger
 * pinches, passing each to InputController. It also forwards mouse-wheel scrolls and the Escape
 * key. Flags carried across frames record whether the current contact has moved and whether a drag
 * has begun. This lets a drag get a Begin, Updates and an End, and keeps a moved or pinched
 * contact from also counting as a tap.
 */
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Services
{
  public class InputService : ITickable
  {
    /// <summary>
    /// Screen pixels a finger must travel from its start before a tap becomes a drag. From
    /// (100,100), reaching (105,108) is about 9.4 and stays a tap, while (108,108) is about 11.3
    /// and begins a drag.
    /// </summary>
    private const float TOUCH_DISTANCE_THRESHOLD = 10f;
    private readonly InputController _inputController;
    private readonly TutorialService _tutorialService;


    private bool _isMoved;
    private Vector2 _startTouchPosition = new Vector2();
    private Vector2 _lastFirstTouchPosition = new Vector2();
    /// <summary>
    /// Set only when a one-finger drag has begun. A pinch sets _isMoved without it, so later
    /// one-finger movement neither pans nor ends a drag.
    /// </summary>
    private bool _singleTouchHappened;

    public InputService(InputController inputController, TutorialService tutorialService)
    {
      _inputController = inputController;
      _tutorialService = tutorialService;
    }

    private void processSingleTouch()
    {
      Touch? touch = getFirstTouch();
      if (touch == null)
      {
        LogUtil.Debug("Touch emulation failed");
        return;
      }

      switch (touch?.phase)
      {
        case TouchPhase.Began:
          _startTouchPosition = touch.Value.position;
          break;
        case TouchPhase.Moved:
          if (!_isMoved)
          {
            float distance = Vector2.Distance(_startTouchPosition, touch.Value.position);
            if (distance > TOUCH_DISTANCE_THRESHOLD)
            {
              _isMoved = true;
              _singleTouchHappened = true;
              _inputController.Move(EMovePhase.Begin, _startTouchPosition, touch.Value.position);
            }
          }
          else if (_singleTouchHappened)
          {
            _inputController.Move(EMovePhase.Update, _startTouchPosition, touch.Value.position);
          }
          break;

        case TouchPhase.Ended:
          // A drag, or an earlier two-finger gesture, suppresses the tap on release; only a drag
          // that began is ended.
          if (!_isMoved)
          {
            _inputController.Touch(touch.Value.position);
          }
          else if (_singleTouchHappened)
          {
            _inputController.Move(EMovePhase.End, _startTouchPosition, touch.Value.position);
          }
          _isMoved = false;
          _singleTouchHappened = false;
          break;
      }

      // Kept so Tick can end a drag at the last known position if the finger disappears without an
      // Ended phase.
      _lastFirstTouchPosition = touch.Value.position;
    }

    private void processMultitouch()
    {
      Touch touch1 = Input.touches[0];
      Touch touch2 = Input.touches[1];

      if (touch2.phase == TouchPhase.Began)
      {
        _inputController.Zoom(EMovePhase.Begin, touch1.position, touch2.position);
      }

      Vector2 delta1 = touch1.deltaPosition.normalized;
      Vector2 delta2 = touch2.deltaPosition.normalized;
      float dot = Vector2.Dot(delta1, delta2);
      // Zooms only while the fingers move in opposite directions, meaning the angle between their
      // normalized deltas exceeds 90 degrees; same-direction moves are ignored.
      if (dot < 0)
      {
        _inputController.Zoom(EMovePhase.Update, touch1.position, touch2.position);
      }

      _isMoved = true;
    }

    public void Tick()
    {
      int touchCount = getTouchCount();

      // No touches means the contact is gone, so a pending drag is closed and both flags are
      // cleared before any new contact is read.
      if (touchCount == 0)
      {
        if (_singleTouchHappened)
        {
          _inputController.Move(EMovePhase.End, _startTouchPosition, _lastFirstTouchPosition);
        }
        _singleTouchHappened = false;
        _isMoved = false;
      }

      if (touchCount == 1)
      {
        processSingleTouch();
      }
      else if (touchCount > 1)
      {
        processMultitouch();
      }

      _inputController.ZoomByMouseWheel(Input.mouseScrollDelta.y);

      // Escape is ignored while the tutorial overlay is showing.
      if (Input.GetKeyDown(KeyCode.Escape) && !_tutorialService.Showing)
      {
        _inputController.BackButtonPressed();
      }
    }

    private int getTouchCount()
    {
      return Input.touchCount;
    }

    private Touch? getFirstTouch()
    {
      return Input.touches[0];
    }
  }
}
