/*
 * Shows a three-tab roster screen for defenders, weapons and magic, whose starting tab, title and
 * banner come from an optional RosterParams passed in as Parameter. Inject subscribes to
 * flag-button changes and tutorial status through a SubscriptionHolder, and handleDestroy disposes
 * it. Start registers the tabs in the order that matches the index constants. It then applies the
 * parameters, and a fixed tab locks the flags and destroys the other two. Later flag changes
 * switch the tab and choose a "select" or "info" title from QuickAssign.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Assets.Scripts.Services.Events;
using System;

namespace Assets.Scripts.UI.TowerMenu
{
	public class RosterBehaviour : BackstackHandlerBehaviour
	{
		private const int DEFENDERS_TAB_INDEX = 0;
		private const int WEAPONS_TAB_INDEX = 1;
		private const int MAGIC_TAB_INDEX = 2;

		public GameObject DefendersTabFlag;
		public GameObject WeaponsTabFlag;
		public GameObject MagicTabFlag;

		public Image Banner;
		public Text Title;
		public Sprite PurpleBanner;
		public Sprite BlueBanner;

		public bool QuickAssign;
		public EZoneType? ZoneType;

		private EventService _eventService;
		private UiService _uiService;
		private LocalizationService _localizationService;

		private SoundManager _soundManager;
		private SubscriptionHolder _subscriptions;

		TabControlBehaviour _tabControl;
		private TutorialService _tutorialService;

		[Inject]
		public void Inject(SoundManager soundManager, EventService eventService, UiService uiService, LocalizationService localizationService, TutorialService tutorialService)
		{
			_soundManager = soundManager;
			_eventService = eventService;
			_uiService = uiService;
			_localizationService = localizationService;
			_tutorialService = tutorialService;

			_subscriptions = new SubscriptionHolder(_eventService);
			_subscriptions.Subscribe<UiActiveFlagButtonChangedEvent>(handleActiveFlagButtonChangedEvent);
			_subscriptions.Subscribe<TutorialStatusEvent>(handleTutorialStatusEvent);
		}

		protected override void handleDestroy()
		{
			_subscriptions.Dispose();
		}

		public void Start()
		{
			_tabControl = GetComponentInChildren<TabControlBehaviour>();
			// Registration order sets tab indices, so these three calls must stay in step with
			// DEFENDERS_TAB_INDEX, WEAPONS_TAB_INDEX and MAGIC_TAB_INDEX (0, 1, 2).
			_tabControl.RegisterTab("TowerMenu\\DefendersRosterTab");
			_tabControl.RegisterTab("TowerMenu\\WeaponsRosterTab");
			_tabControl.RegisterTab("TowerMenu\\MagicRosterTab");

			var parameter = Parameter as RosterParams;
			QuickAssign = parameter != null && parameter.QuickAssign;
			ZoneType = parameter != null ? parameter.ZoneType : null;

			// Defaults apply first: the defenders tab with the info title and all flags touchable,
			// which is all the screen gets when Parameter is absent.
			_tabControl.TabIndex = DEFENDERS_TAB_INDEX;
			Title.text = _localizationService.Localize("roster-info-defenders-title");

			// Для активации кнопок флагов.
			DefendersTabFlag.GetComponent<EventTrigger>().enabled = true;
			WeaponsTabFlag.GetComponent<EventTrigger>().enabled = true;
			MagicTabFlag.GetComponent<EventTrigger>().enabled = true;

			// Without parameters the banner keeps its scene sprite and no RosterMenu tutorial
			// trigger is sent.
			if (parameter == null)
				return;

			// A negative Tab keeps all three tabs switchable but still sets the banner and sends
			// the trigger; RosterParams defaults Tab to 0, which locks the screen to defenders.
			if (parameter.Tab >= 0)
			{
				// Чтобы нельзя было переключаться между вкладками.
				DefendersTabFlag.GetComponent<EventTrigger>().enabled = false;
				WeaponsTabFlag.GetComponent<EventTrigger>().enabled = false;
				MagicTabFlag.GetComponent<EventTrigger>().enabled = false;

				// A Tab outside 0–2 still reaches the tab control, but the switch below matches no
				// case, so no flag is destroyed and the title stays the info defenders title.
				_tabControl.TabIndex = parameter.Tab;
				gameObject.GetComponent<FlagButtonGroupBehaviour>().SetActiveFlagButton(parameter.Tab);

				// Удаляем вкладки, которые не отображаем
				switch (parameter.Tab)
				{
					case DEFENDERS_TAB_INDEX:
						Destroy(WeaponsTabFlag);
						Destroy(MagicTabFlag);
						Title.text = _localizationService.Localize("roster-select-defenders-title");
						break;

					case WEAPONS_TAB_INDEX:
						Destroy(DefendersTabFlag);
						Destroy(MagicTabFlag);
						Title.text = _localizationService.Localize("roster-select-weapons-title");
						break;

					case MAGIC_TAB_INDEX:
						Destroy(DefendersTabFlag);
						Destroy(WeaponsTabFlag);
						Title.text = _localizationService.Localize("roster-select-magic-title");
						break;
				}
			}

			Banner.sprite = parameter.QuickAssign ? PurpleBanner : BlueBanner;

			_eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.RosterMenu));
		}

		public void HandleBackButtonClick()
		{
			_soundManager.SoundPlayByType("Button_3");
			_uiService.PopBackstack();

			_eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.Town));
		}

		private bool handleTutorialStatusEvent(TutorialStatusEvent e)
		{
			// Simulates a touch on the weapons flag, so the tab switch runs through the same
			// flag-button path as a real tap.
			if (e.Status == ETutorialStatus.OpenWeaponTab)
			{
				WeaponsTabFlag.GetComponent<FlagButtonBehaviour>().HandleTouch();
			}

			return true;
		}

		private bool handleActiveFlagButtonChangedEvent(UiActiveFlagButtonChangedEvent arg)
		{
			// Subscriptions are made in Inject, before Start assigns _tabControl, so flag events
			// that arrive earlier are ignored.
			if (_tabControl != null)
			{
				_tabControl.TabIndex = arg.Index;

				// QuickAssign was set from the parameters in Start, false when there were none.
				var mode = QuickAssign ? "select" : "info";

				switch (arg.Index)
				{
					case DEFENDERS_TAB_INDEX:
						Title.text = _localizationService.Localize("roster-" + mode + "-defenders-title");
						break;

					case WEAPONS_TAB_INDEX:
						Title.text = _localizationService.Localize("roster-" + mode + "-weapons-title");
						break;

					case MAGIC_TAB_INDEX:
						Title.text = _localizationService.Localize("roster-" + mode + "-magic-title");
						break;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Immutable options for opening the roster; pass a negative tab to keep every tab available.
	/// </summary>
	public class RosterParams
	{
		public readonly bool QuickAssign;
		public readonly int Tab;
		public readonly EZoneType? ZoneType;

		public RosterParams(bool quickAssign, int tab = 0, EZoneType? zoneType = null)
		{
			QuickAssign = quickAssign;
			Tab = tab;
			ZoneType = zoneType;
		}
	}
}
