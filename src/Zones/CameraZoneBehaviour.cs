/*
 * Reports a mouse click on this background object to the tutorial as a Background click named
 * after the object, but only while the tutorial service waits for a sprite click.
 */
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Zones
{
    public class CameraZoneBehaviour : MonoBehaviour
    {
        private EventService _eventService;
        private TutorialService _tutorialService;

        [Inject]
        public void Inject(EventService eventService, TutorialService tutorialService)
        {
            _eventService = eventService;
            _tutorialService = tutorialService;
        }

        /// <summary>
        /// Unity calls this only for objects with a collider.
        /// </summary>
        private void OnMouseDown()
        {
            if (_tutorialService.HasWaitSpriteClick())
            {
                _eventService.SendMessage(new TutorialButtonEvent(ETutorialClickType.Background, name));
            }
        }
    }
}
