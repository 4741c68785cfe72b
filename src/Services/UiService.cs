using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.UI;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.Services
{
    /// <summary>
    /// Owns the stack of open menu windows. Only the top window is shown, and the camera is locked
    /// while any window is open. Pause starts with the first pausing window and ends when the stack
    /// shrinks back to that window's depth.
    /// </summary>
    public class UiService
    {
        private readonly EventService _eventService;
        private readonly CameraService _cameraService;
        private readonly TimeService _timeService;
        private readonly Stack<GameObject> _stack = new Stack<GameObject>();

        private SubscriptionHolder _subscriptions;
        private bool _blockBackstack;
        /// <summary>
        /// -1 means no pause is active. Otherwise it holds the stack count taken before the pausing
        /// window was pushed. Example: two windows open, a pausing third is pushed, the value
        /// becomes 2, and closing that third window (count back to 2) resumes time.
        /// </summary>
        private int _unpauseBackstackLevel = -1;

        public UiService(UiFactory uiFactory, EventService eventService, CameraService cameraService, TimeService timeService)
        {
            Factory = uiFactory;
            _eventService = eventService;
            _cameraService = cameraService;
            _timeService = timeService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<UiMobileBackEvent>(handleMobileBackEvent);
        }

        /// <summary>
        ///     Factory test access.
        /// </summary>
        public UiFactory Factory { get; private set; }

        public int Level
        {
            get { return _stack.Count; }
        }

        /// <summary>
        ///     Add a new window (menu) to the game.
        /// </summary>
        /// <param name="prefab">New window prefab name.</param>
        /// <param name="parameter">Parameter which is sent into window.</param>
        /// <returns>Instantiated window.</returns>
        public GameObject AddToBackstack(string prefab, object parameter = null)
        {
            // Block player movement and rotation while a big window is open
            if (!_stack.Any())
            {
                _cameraService.EnablePtz = false;
            }

            // Create menu
            var description = FactoryDescriptionBuilder
                .Object(EFactoryType.UI)
                .Prefab(prefab)
                .PositionStyle(EPositionSettings.UsePrefabPosition)
                .Build();
            var result = Factory.Create(description);
            var backstack = result.GetComponent<BackstackHandlerBehaviour>();

            // A prefab without BackstackHandlerBehaviour is destroyed and the caller gets null;
            // the stack is left unchanged, and an empty one unblocks the camera again.
            if (backstack == null)
            {
                Debug.Log("Wrong object added to backstack");
                UnityEngine.Object.Destroy(result);
                if (!_stack.Any())
                {
                    _cameraService.EnablePtz = true;
                }
                return null;
            }

            // Handle time state only 1 time
            if (backstack.Pause && _unpauseBackstackLevel == -1)
            {
                _unpauseBackstackLevel = _stack.Count;
                _timeService.Active = false;
            }

            // Hide previous menu
            if (_stack.Any())
            {
                _stack.Peek().GetComponent<BackstackHandlerBehaviour>().Hide();
            }

            // Stack new menu + some eventual logic
            _stack.Push(result);
            // The window receives its zero-based depth in the stack.
            backstack.HandlePushBackstack(_stack.Count - 1, parameter);
            return result;
        }

        /// <summary>
        ///     Pop backstack.
        /// </summary>
        public void PopBackstack(object result = null)
        {
            // Destroy last menu
            if (_stack.Any())
            {
                // On an empty stack nothing is popped, but the camera and pause checks below still
                // run.
                var go = _stack.Pop();
                UnityEngine.Object.Destroy(go);
            }

            // Set focus to preselected menu
            if (_stack.Any())
            {
                var backstack = _stack.Peek().GetComponent<BackstackHandlerBehaviour>();
                // The event carries the depth of the uncovered window and the result handed back
                // by the closed one.
                _eventService.SendMessage(new UiPopBackstack(_stack.Count - 1, result));
                backstack.Show();
            }

            // Unblock player movement and rotation while no big window active
            if (!_stack.Any())
            {
                _cameraService.EnablePtz = true;
            }

            // Stop Pause mode if we reach panel which turn it on
            if (_unpauseBackstackLevel >= 0 && _unpauseBackstackLevel == _stack.Count)
            {
                _eventService.SendMessage(new UiMenuClosedEvent());
                _timeService.Active = true;
                _unpauseBackstackLevel = -1;
            }
        }

        /// <summary>
        ///     Do not process back stack.
        /// </summary>
        public void BlockBackstack(bool state)
        {
            _blockBackstack = state;
        }

        /// <summary>
        /// A back press is ignored while the backstack is blocked, but it is still reported as
        /// handled.
        /// </summary>
        private bool handleMobileBackEvent(UiMobileBackEvent e)
        {
            if (!_blockBackstack)
            {
                PopBackstack();
            }
            return true;
        }
    }
}
