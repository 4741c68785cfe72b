/*
 * When Enabled is set, HandleClick plays a button sound and sends a UiButtonPressedEvent with Tag,
 * this GameObject and Data. When Enabled is not set, the click is ignored. The fields are
 * protected and Enabled is virtual, so subclasses can reach the services and change the enable
 * rule.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events.Ui;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Assets.Scripts.UI
{
    public class TaggedTouchHandlerBehaviour : MonoBehaviour
    {
        #region Fields

        protected EventService _eventService;
        protected SoundManager _soundManager;

        #endregion

        #region Inject

        [Inject]
        public void Inject(SoundManager soundManager, EventService eventService)
        {
            _soundManager = soundManager;
            _eventService = eventService;
        }

        #endregion

        #region Public properties
        /// <summary>
        /// As an auto-property it starts false, so clicks do nothing until some code sets it.
        /// </summary>
        public virtual bool Enabled { set; get; }
        public string Tag { set; get; }
        public object Data { set; get; }
        #endregion

        #region Callbacks
        public void HandleClick()
        {
            if (!Enabled)
            {
                return;
            }

            _soundManager.SoundPlayByType("Button_4");
            // No bus argument is given here, unlike TaggedTouchEventHandlerBehaviour.
            _eventService.SendMessage(new UiButtonPressedEvent(Tag,this.gameObject, Data));
        }
        #endregion
    }
}
