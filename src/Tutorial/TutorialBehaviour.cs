/*
 * Runs a staged tutorial over the scene. A TutorialModel supplies an ordered list of stages, and
 * each stage starts only when its trigger and condition match. A running stage shows popup text
 * and a highlight on a named scene object, may pause time and lock the background, and then waits
 * for the click it expects. Clicks and triggers arrive through EventService as TutorialButtonEvent
 * and TutorialTriggerEvent, and progress goes back out as TutorialStatusEvent. Other systems call
 * the public Has/Can methods to decide whether their own clicks go through. SetModel has to run
 * before the tutorial starts and before any query that reads the current stage.
 */
using Assets.Scripts.Controllers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.UI.Tutorial;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.Tutorial
{
	public class TutorialBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Padding added to both the width and the height of a highlighted UI element when
		/// BacklightRectButton is sized around it.
		/// </summary>
		private const float BACKLIGHT_RECT_SIZE_OFFSET = 30;

		public RectTransform BacklightRectButton;
		public Image BacklightArrow;
		public SlicedFade BacklightFade;
		public GameObject LockBackground;
		public GameObject SubjectPanel;
		public GameObject MissClick;
		public TutorialPopupTextBehaviour PopupText;
		
		private TutorialModel _model; // configuration model
		private bool _playingTutorial;
		private bool _playingStage;
		private int _stageNum;
		private TutorialStageModel _stage;
		private ETutorialTrigger _lastTrigger; // saving even outside tutorial (callled before tutorial)

		/// <summary>
		/// Gates the Sprite and Button branches of handleButtonEvent. It becomes true only when
		/// showBacklight finds its subject, and playStage clears it again for Background stages.
		/// </summary>
		private bool _backlightingActive;
		private Image _backlightingImage;
		private float _backlightTimer;
		private GameObject _clickableButton;
		private TutorialBacklightOnScene _clickableBacklightOnScene;
		private BattleZoneSectorBehaviour _sector;
		private Town.TownButton _townButton;

		/// <summary>
		/// The TimeService.Active value captured when a stage starts, written back by stopStage.
		/// </summary>
		private bool _lastPauseState;
		/// <summary>
		/// Original parent of a generic highlighted UI element while it sits under SubjectPanel;
		/// hideBacklight restores it.
		/// </summary>
		private Transform _savedParent;

		private EventService _eventService;
		private SubscriptionHolder _subscriptions;
		private UiService _uiService;
		private TimeService _timeService;
		private BattleZoneBehaviour _battleZone;
		private GameModelService _gameModelService;

		[Inject]
		public void Inject(EventService eventService, UiService uiService, TimeService timeService, BattleZoneBehaviour battleZone, GameModelService gameModelService)
		{
			_eventService = eventService;
			_uiService = uiService;
			_timeService = timeService;
			_battleZone = battleZone;
			_gameModelService = gameModelService;

			// These subscriptions stay live until OnDestroy disposes the holder.
			_subscriptions = new SubscriptionHolder(_eventService);
			_subscriptions.Subscribe<TutorialButtonEvent>(handleButtonEvent);
			_subscriptions.Subscribe<TutorialTriggerEvent>(handleTriggerEvent);
			_subscriptions.Subscribe<TutorialStatusEvent>(handleTutorialStatusEvent);

			// This leaves the overlay idle: backlights, popup and lock are hidden. It also writes
			// _lastPauseState, still false at this point, into TimeService.Active.
			stopStage();
			MissClick.SetActive(false);
		}

		public void SetModel(TutorialModel model, int stageNum)
		{
			_model = model;

			_stageNum = stageNum;
			// findGoto replaces the requested stage with the first stage flagged Goto, if there is
			// one; otherwise the given number stays.
			findGoto(ref _stageNum);
			_stage = _model.Stages[_stageNum];

			// Resuming past stage 0 announces the stage with Skip false, the same message
			// nextStage sends on every advance.
			if (_stageNum != 0)
			{
				_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.NextStage, _stageNum, false));
			}
		}

		public bool HasPlayingStage()
		{
			return _playingStage;
		}

		public bool HasWaitSpriteClick()
		{
			return _stage.ClickType == ETutorialClickType.Sprite;
		}

		public bool HasWaitSectorClick()
		{
			if (PopupText.HasWrittingText())
			{
				return false; // not puase by HasWrittingText
			}

			if (_stage.ClickType == ETutorialClickType.BattleSector)
			{
				return true;
			}

			return false;
		}

		public bool HasWaitFloorClick()
		{
			if (PopupText.HasWrittingText())
			{
				return false; // not puase by HasWrittingText
			}

			if (_stage.ClickType == ETutorialClickType.TowerFloor)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The checks run in priority order. Once any reached stage allows attacking enemies on the
		/// way, sector clicks are never skipped. Next, clicks are skipped while text is writing or
		/// right after a BeforeBattle or StartWave trigger. With no stage playing, nothing is
		/// skipped.
		/// </summary>
		public bool HasSkipSectorClick(string sectorName)
		{
			if (CanAttackEnemiesOnWay())
			{
				return false; // on the way via method HasWaitFloorClick or HasWaitSectorClick
			}

			if (PopupText.HasWrittingText() || _lastTrigger == ETutorialTrigger.BeforeBattle || _lastTrigger == ETutorialTrigger.StartWave)
			{
				return true;
			}

			if (_playingStage == false)
			{
				return false;
			}
			
			// Because && binds tighter than ||, a TowerFloor stage skips every sector, and a
			// BattleSector stage skips only the sectors it does not name.
			if (_stage.ClickType == ETutorialClickType.TowerFloor
				|| _stage.ClickType == ETutorialClickType.BattleSector && _stage.Subject != sectorName)
			{
				return true;
			}

			return false;
		}

		public bool HasSkipFloorClick(string defenceZoneName)
		{
			// An AllTowerFloors stage accepts every floor, so this check comes before all the
			// others.
			if (_stage.ClickType == ETutorialClickType.AllTowerFloors)
			{
				return false;
			}

			if (CanAttackEnemiesOnWay())
			{
				return false; // on the way via method HasWaitFloorClick or HasWaitSectorClick
			}

			if (PopupText.HasWrittingText() || _lastTrigger == ETutorialTrigger.BeforeBattle || _lastTrigger == ETutorialTrigger.StartWave)
			{
				return true;
			}

			if (_playingStage == false)
			{
				return false;
			}
			
			if (_stage.ClickType == ETutorialClickType.BattleSector 
				|| _stage.ClickType == ETutorialClickType.TowerFloor && _stage.Subject != defenceZoneName)
			{
				return true;
			}

			return false;
		}

		// allow to attack missions enemies
		public bool CanAttackEnemiesOnWay()
		{
			// The scan covers stages 0 through _stageNum inclusive, so the flag stays on once any
			// reached stage sets it. For example, if stage 2 is flagged, this returns true at
			// stage 3 and false at stage 1.
			for (int i = 0; i <= _stageNum && i < _model.Stages.Count; i++)
			{
				if (_model.Stages[i].AttackEnemiesOnWay)
				{
					return true;
				}
			}

			return false;
		}

		// react to mission generation
		public List<Mission> GetMissions()
		{
			// A SecondMission stage replaces generated missions with mission index 1 of the model;
			// null tells the caller to keep its own.
			if (_stage.SecondMission)
			{
				return new List<Mission>
				{
					_model.Missions[1],
				};
			}

			return null;
		}

		// open required menu passing to MenuController
		public string GetTabToOpen()
		{
			if (_stage != null)
			{
				return _stage.TabToOpen;
			}

			return string.Empty;
		}

		public bool CanPressSprite(string backlight)
		{
			if (_playingStage == false)
			{
				return true;
			}

			// With no stage playing, every sprite is pressable. Otherwise clicks are blocked while
			// text is writing, and a Sprite stage admits only its own backlight.
			if (PopupText.HasWrittingText()
				|| _stage.ClickType == ETutorialClickType.Sprite && _stage.Backlight != backlight)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public bool CanPressButton(string button)
		{
			// Only Town-triggered stages restrict buttons: Sprite stages block every button, and
			// Button stages allow only the backlit one.
			if (_playingStage && _stage.Trigger == ETutorialTrigger.Town)
			{
				if (_stage.ClickType == ETutorialClickType.Sprite // only sprites avaliable to click
					|| _stage.ClickType == ETutorialClickType.Button && _stage.Backlight != button)
				{
					return false;
				}
			}

			return true;
		}

		public void OnDestroy()
		{
			_subscriptions.Dispose();
		}

		public void ShowMissClick()
		{
			// Deactivating first makes the re-enable restart whatever runs on enable, even if the
			// marker was already shown.
			MissClick.transform.position = Input.mousePosition;
			MissClick.SetActive(false);
			MissClick.SetActive(true);
		}

		private void start()
		{
			_playingTutorial = true;

			checkFirstBattle();

			// A TowerMenu stage that starts at the base UI level pushes the tower menu onto the
			// backstack and announces it as opened.
			if (_stage != null && _stage.Trigger == ETutorialTrigger.TowerMenu && _uiService.Level == 0)
			{
				_uiService.AddToBackstack("TowerMenu\\Menu");
				_eventService.SendMessage(new UiMenuOpenedEvent(true));
			}
		}

		private void checkFirstBattle()
		{
			if (_stage != null && _stage.FirstMission)
			{
				playBattle(0);
			}
		}

		private void playStage()
		{
			_playingStage = true;

			// set battle zone sector
			if (_stage.ClickType == ETutorialClickType.BattleSector)
			{
				// The sector is resolved at play time, so the stage names it as one-based: index 0
				// becomes "Sector1".
				var sectorIndex = _battleZone.GetSectorIndexWithSquad();
				_stage.Backlight = "Sector" + (sectorIndex + 1);
				_stage.Subject = _stage.Backlight;
			}

			// popup text
			if (_stage.Text != null && _stage.Text != string.Empty)
			{
				PopupText.Show(_stage.Text, _stage.TextAnchor, _stage.ClickType == ETutorialClickType.Background);
			}

			// focus backlight
			if (_stage.Backlight != null && _stage.Backlight != string.Empty)
			{
				showBacklight(_stage.Backlight);
				// showBacklight sets the flag when it finds the subject. Background stages clear
				// it here so that the background branch of handleButtonEvent can fire.
				_backlightingActive = _stage.ClickType != ETutorialClickType.Background;
			}

			// pause time
			_lastPauseState = _timeService.Active;
			// The prior state is kept so stopStage can restore it; a Pause stage sets Active to
			// false.
			_timeService.Active = !_stage.Pause;

			// lockbackground
			var lockEnabled = _stage.ClickType == ETutorialClickType.Background || _stage.ClickType == ETutorialClickType.Button;
			LockBackground.SetActive(lockEnabled);

			// handle status requests for managers
			if (_stage.SpellsPanel)
			{
				_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.SpellsPanel));
			}
			if (_stage.PauseButton)
			{
				_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.PauseButton));
			}
			// new - for waves tutorial
			if (_stage.DamageOnDefenders)
			{
				_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.DamageOnDefenders));
			}
			if (_stage.TabToOpen == "RosterMenuWeaponTab")
			{
				_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.OpenWeaponTab));
			}

			// Stages of type None carry no click and advance at once, so several can chain through
			// in one call.
			if (_stage.ClickType == ETutorialClickType.None)
			{
				nextStage();
			}
		}

		private void stopStage()
		{
			_playingStage = false;

			hideBacklight();

			PopupText.Hide();

			BacklightRectButton.gameObject.SetActive(false);
			BacklightFade.gameObject.SetActive(false);
			BacklightArrow.gameObject.SetActive(false);

			LockBackground.SetActive(false);

			// resume pause game
			_timeService.Active = _lastPauseState;

			// hides additional backlights non related to backlight color scheme
			if (_sector != null)
			{
				_sector.SetBacklightVisible(false);
			}
			if (_townButton != null)
			{
				_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.HideTownButton, _townButton.name));
				_townButton = null;
			}

			// hide tower additional backlights
			if (_stage != null && _stage.ClickType == ETutorialClickType.AllTowerFloors)
			{
				setTowerBacklight(false);
			}
		}

		private void finishTutorial()
		{
			_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.Finish));
		}

		private void nextStage()
		{
			// Cleanup happens before the index moves, so it undoes the highlights of the stage
			// that just finished.
			stopStage();

			_stageNum++;
			if (_stageNum >= _model.Stages.Count)
			{
				finishTutorial();
			}
			else
			{
				_stage = _model.Stages[_stageNum];
				_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.NextStage, _stageNum, _stage.Skip));

				// The next stage plays at once if the last trigger seen matches it, or if it has
				// no trigger, and its condition holds; otherwise it waits for handleTriggerEvent.
				if (checkCurrentStageByTrigger(_lastTrigger) && checkCondition())
				{
					playStage();
				}
			}
		}

		private void playBattle(int missionNum)
		{
			// missionNum indexes _model.Missions: 0 is the first battle and 1 the second.
			var wavesController = _battleZone.GetComponent<WavesControllerBehaviour>();
			wavesController.StartBattle(_model.Missions[missionNum]);
		}

		#region Backlight

		private void showBacklight(string backlightId)
		{
			_backlightingActive = false;
			_backlightTimer = 0;

			BacklightRectButton.gameObject.SetActive(false);
			BacklightFade.gameObject.SetActive(false);

			// The subject is looked up by GameObject name. If nothing is found, no highlight
			// appears and _backlightingActive stays false.
			var subject = GameObject.Find(backlightId);
			if (subject != null)
			{
				_clickableBacklightOnScene = subject.GetComponent<TutorialBacklightOnScene>();

				// _sector and _townButton are kept even when an earlier branch wins, so stopStage
				// can hide their effects later.
				_sector = subject.GetComponent<BattleZoneSectorBehaviour>();
				_townButton = subject.GetComponent<Town.TownButton>();
				var defenceZoneSelector = subject.GetComponent<DefenceZoneSelectorBehaviour>();
				var towerController = subject.GetComponent<TowerControllerBehaviour>();

				if (backlightId == "Battle Zone")
				{
					// show all sectors with squads
					setSectorsBacklight(true);
				}
				else if (towerController != null)
				{
					// show floors
					setTowerBacklight(true);
				}
				else if (_clickableBacklightOnScene != null)
				{
					// show on-scene backlight with animation
					_clickableBacklightOnScene.Show();
				}
				else if (_sector != null)
				{
					// showing on-scene arrow animation
					_sector.SetBacklightVisible(true);
				}
				else if (_townButton != null)
				{
					// showing effect for pulsing town button
					_eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.ShowTownButton, _townButton.name));
				}
				else if (defenceZoneSelector != null)
				{
					// highlight floor number badge
					defenceZoneSelector.SetBacklight(true);
				}
				else
				{
					_clickableButton = subject;

					var rect = subject.GetComponent<RectTransform>();
					if (rect != null)
					{
						// A 100×40 element, for example, gets a 130×70 frame.
						BacklightRectButton.sizeDelta = new Vector2(rect.rect.width, rect.rect.height)
							+ BACKLIGHT_RECT_SIZE_OFFSET * Vector2.one;
						
					}
					BacklightRectButton.transform.position = subject.transform.position;
					BacklightRectButton.gameObject.SetActive(true);

					// save old subject's parent
					_savedParent = null;
					// Unless the stage sets an overlay exception, the element is moved under
					// SubjectPanel and its parent is remembered for hideBacklight.
					if (!_stage.BacklightSubjectOverlayException)
					{
						_savedParent = subject.transform.parent;
						subject.transform.SetParent(SubjectPanel.transform);
					}
				}

				_backlightingActive = true;
			}
		}

		private void hideBacklight()
		{
			_backlightingActive = false;
			_backlightingImage = null;

			// restore old parent
			if (_clickableButton != null && _savedParent != null)
			{
				_clickableButton.transform.SetParent(_savedParent);
				_clickableButton = null;
			}

			// hide on-scene backlight with animation
			if (_clickableBacklightOnScene != null)
			{
				_clickableBacklightOnScene.Hide();
			}
			_clickableBacklightOnScene = null;
		}

		#endregion

		#region Events

		private bool handleButtonEvent(TutorialButtonEvent e)
		{
			// Every path returns true; a click is ignored while text is writing or when no stage
			// is running.
			if (PopupText.HasWrittingText() || _playingStage == false)
			{
				return true; // dont needs processing
			}

			// old style, transform to new for background
			if (e.ClickType == ETutorialClickType.Button && _stage.ClickType == ETutorialClickType.Background)
			{
				e.ClickType = ETutorialClickType.Background;
			}

			// error, miss click 
			if (_stage.ClickType != ETutorialClickType.Background
				&& !checkSameClickType(e.ClickType, _stage.ClickType))
			{
				ShowMissClick();
				return true;
			}

			// check subject for click
			if (_backlightingActive && e.ClickType == ETutorialClickType.Sprite)
			{
				// for checking click on towns
				if (_townButton != null && _townButton.name == e.Subject)
				{
					nextStage();
				}
				else if (_clickableBacklightOnScene != null)
				{
					// open camp menu
					if (_clickableBacklightOnScene.OpenCamp)
					{
						_clickableBacklightOnScene.OpenCampMenu();
					}
					_clickableBacklightOnScene.Hide();

					nextStage();
				}
			}
			// button clicked
			else if (_backlightingActive && e.ClickType == ETutorialClickType.Button)
			{
				if (_clickableButton != null)
				{
					var button = _clickableButton.GetComponent<Button>();

					// The flag is read before nextStage swaps _stage. The click then either starts
					// mission 1 or is forwarded to the button's own onClick.
					var secondMission = _stage.SecondMission;
					nextStage();

					if (secondMission)
					{
						playBattle(1);
					}
					else if (button != null && button.onClick != null)
					{
						button.onClick.Invoke();
					}
				}
			}
			// accept any tower floor
			else if (e.ClickType == ETutorialClickType.TowerFloor
				&& _stage.ClickType == ETutorialClickType.AllTowerFloors)
			{
				setTowerBacklight(false);
				nextStage();
			}
			// block all floors except required
			else if (e.ClickType == ETutorialClickType.TowerFloor && _stage.CheckSubject(e.Subject))
			{
				if (_clickableBacklightOnScene != null)
				{
					_clickableBacklightOnScene.Hide();
				}

				nextStage();
			}
			// accept any battle zone sector
			else if (e.ClickType == ETutorialClickType.BattleSector
				&& _stage.ClickType == ETutorialClickType.AllBattleSectors)
			{
				setSectorsBacklight(false);
				nextStage();
			}
			// check battle zone sector
			else if (e.ClickType == ETutorialClickType.BattleSector && _stage.CheckSubject(e.Subject))
			{
				if (_clickableBacklightOnScene != null)
				{
					_clickableBacklightOnScene.Hide();
				}
				
				nextStage();
			}
			// waiting for background
			else if (!_backlightingActive && e.ClickType == ETutorialClickType.Background)
			{
				nextStage();
			}

			return true;
		}

		private bool handleTriggerEvent(TutorialTriggerEvent e)
		{
			if (PopupText.HasWrittingText())
			{
				return true;
			}

			// The trigger is stored before the _playingTutorial check, so triggers that fire
			// before Start are remembered and replayed there.
			_lastTrigger = e.Trigger;

			if (!_playingTutorial)
			{
				return true;
			}

			if (checkCurrentStageByTrigger(e.Trigger) && checkCondition())
			{
				playStage();
			}

			return true;
		}

		private bool handleTutorialStatusEvent(TutorialStatusEvent e)
		{
			if (e.Status == ETutorialStatus.Start)
			{
				start();

				// call playing after start event
				if (_lastTrigger != ETutorialTrigger.None)
				{
					handleTriggerEvent(new TutorialTriggerEvent(_lastTrigger));
				}
			}

			return true;
		}

		#endregion

		private bool checkSameClickType(ETutorialClickType clickType1, ETutorialClickType clickType2)
		{
			// For example, a TowerFloor click matches an AllTowerFloors stage, but not the other
			// way round.
			return clickType1 == clickType2
				|| clickType1 == ETutorialClickType.TowerFloor && clickType2 == ETutorialClickType.AllTowerFloors
				|| clickType1 == ETutorialClickType.BattleSector && clickType2 == ETutorialClickType.AllBattleSectors;
		}

		private bool checkCurrentStageByTrigger(ETutorialTrigger trigger)
		{
			if (_playingStage || _stage == null)
			{
				return false;
			}

			// A stage with trigger None matches whatever trigger arrives.
			return _stage.Trigger == trigger || _stage.Trigger == ETutorialTrigger.None;
		}

		private bool checkCondition()
		{
			// The default case and every case that breaks, RifleFloor included, fall through to
			// false.
			switch (_stage.Condition)
			{
				case ETutorialConditionType.None:
					{
						return true;
					}
				default:
					{
						break;
					}
				case ETutorialConditionType.DefenderLowHealth:
					{
						// check for defenders health
						foreach (var defenderPersistent in _gameModelService.PlayerModel.Defenders)
						{
							var defender = _gameModelService.GetDefender(defenderPersistent.Id);
							if (defender.Health.Value < defender.Health.MaxValue)
							{
								return true;
							}
						}

						break;
					}
				case ETutorialConditionType.BallistaAvailable:
					{
						// check for ballista tower zones
						if (_gameModelService.PlayerModel.TowerZones.Where(z => z.ZoneType == EZoneType.Ballista).Any())
						{
							return true;
						}

						break;
					}
				case ETutorialConditionType.SpellLowAmount:
					{
						// check if buy slot required
						foreach (var spellPersistent in _gameModelService.PlayerModel.Spells)
						{
							var spell = _gameModelService.GetSpell(spellPersistent.Kind);
							if (spellPersistent.Count < spell.MaxCount)
							{
								return true;
							}
						}

						break;
					}
				case ETutorialConditionType.RifleFloor:
					{
						break;
					}
				case ETutorialConditionType.HaveLevel6:
					{
						// check for level 6 or higher
						var playerLevel = _gameModelService.PlayerModel.Properties.Level;
						return playerLevel >= 6;
					}
				case ETutorialConditionType.HaveGoldForTowerUpgrade:
					{
						// check for money >= 34
						var playerMoney = _gameModelService.PlayerModel.Properties.Gold;
						return playerMoney >= 34;
					}
			}

			return false;
		}

		private void Update()
		{
			updateBacklight();
		}

		private void updateBacklight()
		{
			if (_backlightingImage != null)
			{
				// pulse painting
				_backlightTimer += Time.deltaTime; // time in seconds
				// Alpha is Lerp(0.5, 1, sin²t), so it swings between 0.5 and 1 with a period of π
				// seconds: at t = π/2 it is 1, at t = π it is 0.5.
				var sine = Mathf.Sin(_backlightTimer);
				var color = _backlightingImage.color;
				color.a = Mathf.Lerp(0.5f, 1, sine * sine);
				_backlightingImage.color = color;
			}
		}

		private void setTowerBacklight(bool visible)
		{
			// Does nothing if no object named "Tower" with a TowerControllerBehaviour exists.
			var towerGO = GameObject.Find("Tower");
			if (towerGO == null)
			{
				return;
			}

			var tower = towerGO.GetComponent<TowerControllerBehaviour>();
			if (tower == null)
			{
				return;
			}

			var selectorFloors = tower.GetSelectorFloors();

			foreach (var selectorFloor in selectorFloors)
			{
				selectorFloor.SetBacklight(visible);
			}
		}

		private void setSectorsBacklight(bool visible)
		{
			var sectors = _battleZone.GetSectorsWithSquad();

			foreach (var sector in sectors)
			{
				sector.SetBacklightVisible(visible);
			}
		}

		private bool findGoto(ref int stageNum)
		{
			// Only the first stage with Goto set counts; the result is true if one was found.
			for (int i = 0; i < _model.Stages.Count; i++)
			{
				if (_model.Stages[i].Goto)
				{
					stageNum = i;
					return true;
				}
			}

			return false;
		}
	}
}
