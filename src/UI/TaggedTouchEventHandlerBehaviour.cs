/*
 * OnTouch sends a UiButtonPressedEvent with the Tag field and this GameObject through the injected
 * EventService, on the bus named by the Bus field.
 */
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events.Ui;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.UI
{
    public class TaggedTouchEventHandlerBehaviour : MonoBehaviour
    {
        #region Public properties

        public string Tag;
        public string Bus;

        #endregion

        #region Fields
        private EventService _eventService;

        #endregion

        #region Inject
        [Inject]
        public void Inject(EventService eventService)
        {
            _eventService = eventService;
        }

        #endregion

        #region Callbacks
        public void OnTouch()
        {
    	    // An empty Bus string is passed as null, the same as an unset field.
    	    _eventService.SendMessage(new UiButtonPressedEvent(Tag, gameObject), string.IsNullOrEmpty(Bus) ? null : Bus);
        }
        #endregion
    }
}
