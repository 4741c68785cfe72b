/*
 * Turns pointer clicks on a UI element into TutorialButtonEvent messages, as Background or Button
 * clicks depending on IsBackground.
 */
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Assets.Scripts.UI.Tutorial
{
	public class TutorialUIClicker : MonoBehaviour, IPointerClickHandler
	{
		public bool IsBackground;

		private EventService _eventService;

		[Inject]
		public void Inject(EventService eventService)
		{
			_eventService = eventService;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			var clickType = ETutorialClickType.Button;
			if (IsBackground)
			{
				clickType = ETutorialClickType.Background;
			}

			// The GameObject's name is sent as the event subject.
			_eventService.SendMessage(new TutorialButtonEvent(clickType, name));
		}
	}
}
