/*
 * Two tutorial helpers. SlicedFade sizes four layout panels around a target RectTransform.
 * TutorialBacklightOnScene turns a scene sprite's renderer and collider on or off, reports clicks
 * on it as tutorial button events, and can open the shop when the UI is at level 0.
 */
namespace Assets.Scripts.Tutorial
{
	using Assets.Scripts.Models;
	using Assets.Scripts.Models.Enums;
	using Assets.Scripts.Services;
	using Assets.Scripts.Services.Events;
	using Assets.Scripts.Services.Events.Ui;
	using Assets.Scripts.UI.Tutorial;
	using Assets.Scripts.UI.TowerMenu;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using Zenject;

	public class SlicedFade : MonoBehaviour
	{
		public LayoutElement LeftPanel;
		public LayoutElement CenterPanel;
		public LayoutElement UpPanel;
		public LayoutElement CorePanel;

		/// <summary>
		/// The left width is the target's left edge (x minus half the width) and the up height is
		/// its top edge (y plus half the height). For example, position (300, 500) with a 200×100
		/// rect gives 200 and 550.
		/// </summary>
		public void SetRect(RectTransform rt)
		{
			var realTransform = rt.transform;
			LeftPanel.minWidth = realTransform.position.x - rt.rect.width/2;
			CenterPanel.minWidth = rt.rect.width;
			UpPanel.minHeight = realTransform.position.y + rt.rect.height/2;
			CorePanel.minHeight = rt.rect.height;
			Debug.Log(LeftPanel.minWidth + " " + CenterPanel.minWidth + " " + UpPanel.minHeight + " " + CorePanel.minHeight);
			Debug.Log(realTransform.position);
		}
	}

	public class TutorialBacklightOnScene : MonoBehaviour
	{
		public bool OpenCamp;
		private EventService _eventService;
		private UiService _uiService;

		[Inject]
		public void Inject(EventService eventService, UiService uiService)
		{
			this._eventService = eventService;
			this._uiService = uiService;
		}

		public void Show()
		{
			this.setEnabled(true);
		}

		public void Hide()
		{
			this.setEnabled(false);
		}

		public void OpenCampMenu()
		{
			// The method acts only when the UI service reports level 0; at any other level nothing
			// is pushed and no event is sent.
			if (_uiService.Level == 0)
			{
				this._uiService.AddToBackstack("Shop\\Shop");
				this._eventService.SendMessage(new UiMenuOpenedEvent(false));
			}
		}
		
		/// <summary>
		/// Both components are optional and are skipped if absent. Unity delivers OnMouseDown
		/// through a collider, so hiding the collider also stops clicks.
		/// </summary>
		private void setEnabled(bool enabled)
		{
			var spriteRenderer = this.GetComponent<SpriteRenderer>();
			if(spriteRenderer != null)
			{
				spriteRenderer.enabled = enabled;
			}
			var boxCollider2D = this.GetComponent<BoxCollider2D>();
			if(boxCollider2D != null)
			{
				boxCollider2D.enabled = enabled;
			}
		}

		private void OnMouseDown()
		{
			this._eventService.SendMessage(new TutorialButtonEvent(ETutorialClickType.Sprite, this.name));
		}
	}
}
