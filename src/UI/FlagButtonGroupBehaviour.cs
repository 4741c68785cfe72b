/*
 * Keeps at most one of its child flag buttons toggled. Awake collects the children and Start
 * selects the first one. Each selection untoggles the previous button, toggles the new one, sets
 * its Animator's IsActive, and sends UiActiveFlagButtonChangedEvent with the button's list index.
 * SetClickability(false) blocks every selection, including the one made in Start.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events.Ui;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.UI
{
    public class FlagButtonGroupBehaviour : MonoBehaviour
    {
        private GameObject _activeChild;
        private bool _clickability = true;
        private EventService _eventService;

        private readonly List<GameObject> _flagButtons = new List<GameObject>();
        
        [Inject]
        public void Inject(EventService eventService)
        {
            _eventService = eventService;
        }

        public void Awake()
        {
            // Only direct children that have a FlagButtonBehaviour are kept, in hierarchy order.
            // That order defines the indexes used by SetActiveFlagButton(int) and by the event.
            for (var i = 0; i < transform.childCount; i++)
            {
                var childGo = transform.GetChild(i).gameObject;
                if (childGo.GetComponent<FlagButtonBehaviour>())
                    _flagButtons.Add(childGo);
            }
        }

        public void OnEnable()
        {
            // Restores the remembered button's toggled look and IsActive value when the group is
            // re-enabled. On the first enable after Awake nothing is selected yet.
            if (_activeChild != null)
            {
                activate(_activeChild);
            }
        }

        public void Start()
        {
            if (_flagButtons.Count > 0)
            {
                var firstFlagButton = _flagButtons.First();
                SetActiveFlagButton(firstFlagButton);
            }
        }

        public void SetClickability(bool value)
        {
            _clickability = value;
        }

        public void SetActiveFlagButton(int index)
        {
            if (!_clickability) return;
            // An index outside the collected list throws from the List indexer.
            var flagButton = _flagButtons[index];
            SetActiveFlagButton(flagButton);
        }

        public void SetActiveFlagButton(GameObject activeButton)
        {
            if (!_clickability) return;
            if (_activeChild != null)
            {
                deactivate(_activeChild);
            }

            // Reselecting the current button untoggles and retoggles it, and still sends the
            // event.
            _activeChild = activeButton;
            activate(activeButton);

            var args = new UiActiveFlagButtonChangedEvent(getIndex(activeButton));
            _eventService.SendMessage(args);
        }

        private void activate(GameObject button)
        {
            button.GetComponent<FlagButtonBehaviour>().SetState(EFlagButtonState.Toggled);
            var animator = button.GetComponent<Animator>();
            animator.SetInteger("IsActive", 1);
        }

        private void deactivate(GameObject button)
        {
            button.GetComponent<FlagButtonBehaviour>().SetState(EFlagButtonState.Untoggled);
            var animator = button.GetComponent<Animator>();
            animator.SetInteger("IsActive", 0);
        }

        private int getIndex(GameObject obj)
        {
            // Returns -1 for an object that is not among the collected buttons.
            return _flagButtons.IndexOf(obj);
        }
    }
}
