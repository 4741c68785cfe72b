/*
 * Shows the details screen for one spell, opened with TowerMenuSpellInfoParams. It displays name,
 * description, level, a double-size sprite and impact stats, plus the stock count, a recharge
 * countdown and a scroll cost when Real is set. Inject subscribes to persistent updates and
 * upgrades, handleInitialize reads the parameters and calls refresh, and handleDestroy disposes
 * the subscriptions. Update recomputes the countdown and cost every frame and sets _enough, which
 * gates HandleRechargeButtonClick.
 */
using System;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Linq;

namespace Assets.Scripts.UI.TowerMenu
{
	/// <summary>
	/// Real false hides the count, recharge and scroll parts, so the screen shows only static
	/// stats.
	/// </summary>
	public class TowerMenuSpellInfoParams
	{
		public readonly SpellModel SpellModel;
		public readonly SpellPersistentModel SpellPersistent;
		public readonly bool Real;

		public TowerMenuSpellInfoParams(SpellModel model, SpellPersistentModel persistent, bool real)
		{
			SpellModel = model;
			SpellPersistent = persistent;
			Real = real;
		}
	}

	public class SpellInfoBehaviour : BackstackHandlerBehaviour
	{
		public Text NameLabel;
		public Text DescriptionText;

		[Space(10)]
		public Image SpellImage;
		public Text LevelLabel;

		[Space(10)]
		public Text DamageLabel;
		public Text DamageValue;
		public Image DamageIcon;
		public Text DurationValue;
		public Text CooldownValue;
		public Text RechargeValue;

		[Space(10)]
		public Text CounterText;
		public Text RechargeText;
		public Text ScrollsText;
		public Button RechargeButton;
		public Image Banner;
		public Image Scroll;

		[Space(10)]
		public Sprite EffectFire;
		public Sprite EffectIce;
		public Sprite EffectPoison;
		public Sprite EffectStun;
		public Sprite EffectHealCastle;
		public Sprite EffectHeaHeroes;

		[Space(10)]
		public Color DefaultColor;
		public Color NotEnoughColor;

		private SpellModel _model;
		private SpellPersistentModel _persistent;
		private bool _real;

		private UiService _uiService;
		private GameModelService _gameModelService;
		private SpriteCache _spriteCache;
		private LocalizationService _localizationService;
		private SpellManager _spellManager;
		private EventService _eventService;
		private SoundManager _soundManager;
		private SubscriptionHolder _subscriptions;

		/// <summary>
		/// Written by every Update; it starts true so a click before the first frame is not
		/// blocked.
		/// </summary>
		private bool _enough = true;

		[Inject]
		public void Inject(SoundManager soundManager, UiService uiService, GameModelService gameModelService, SpriteCache spriteCache, LocalizationService localizationService, SpellManager spellManager, EventService eventService)
		{
			_soundManager = soundManager;
			_uiService = uiService;
			_gameModelService = gameModelService;
			_spriteCache = spriteCache;
			_localizationService = localizationService;
			_spellManager = spellManager;
			_eventService = eventService;

			_subscriptions = new SubscriptionHolder(_eventService);
			_subscriptions.Subscribe<SpellsPersistentsUpdatedEvent>(handleSpellsPersistentsUpdated);
			_subscriptions.Subscribe<SpellUpgradedEvent>(handleSpellUpgraded);
		}

		protected override void handleInitialize()
		{
			// Parameter must be a TowerMenuSpellInfoParams, because its fields are read directly.
			var parameter = Parameter as TowerMenuSpellInfoParams;
			_model = parameter.SpellModel;
			_persistent = parameter.SpellPersistent;
			_real = parameter.Real;

			refresh();

			_eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.SpellInfo));
		}

		protected override void handleDestroy()
		{
			_subscriptions.Dispose();
		}

		/// <summary>
		/// Runs every frame even when Real is false; the texts it writes are then hidden.
		/// </summary>
		public void Update()
		{
			// Remaining seconds are ReplenishCooldownLeft minus the time since
			// SpellManager.LastUpdated, clamped at 0. Example: 300 left and 120 s elapsed give
			// 180.
			int rechargeLeft = Mathf.RoundToInt((float)Math.Max(0, _persistent.ReplenishCooldownLeft - (DateTime.Now - _spellManager.LastUpdated).TotalSeconds));
			RechargeText.text = _localizationService.Localize("spell-recharge-time", TimeUtil.CooldownToString(rechargeLeft));

			// The cost scales linearly with the time left, and ReplenishCooldown is multiplied by
			// 60 to convert it to seconds. Example: RechargeCost 30, 180 s left and a 10-minute
			// cooldown give 30*180/600 = 9 scrolls.
			int cost = Mathf.RoundToInt((float)_model.RechargeCost * rechargeLeft / (_model.ReplenishCooldown * 60));
			ScrollsText.text = cost.ToString();

			if (cost <= _gameModelService.PlayerModel.Properties.Scrolls)
			{
				_enough = true;
				ScrollsText.color = DefaultColor;
			}
			else
			{
				_enough = false;
				ScrollsText.color = NotEnoughColor;
			}
		}

		public void HandleBackButtonClick()
		{
			_soundManager.SoundPlayByType("Button_4");
			_uiService.PopBackstack();
		}

		public void HandleRechargeButtonClick()
		{
			// When the player cannot afford it, the click does nothing, with no sound and no
			// purchase.
			if (_enough)
			{
				_soundManager.SoundPlayByType("Button_4");
				_spellManager.BuySpellCharge(_model.Kind);
			}
		}

		public void HandleUpgradeButtonClick()
		{
			// The upgrade screen gets the same model and persistent with Real forced to true.
			var param = new TowerMenuSpellInfoParams(_model, _persistent, true);
			_uiService.AddToBackstack("TowerMenu\\UpgradeSpell", param);
		}

		private void refresh()
		{
            NameLabel.text = _localizationService.LocalizeName(_model.Kind);
			DescriptionText.text =_localizationService.LocalizeDescription(_model.Kind);

			LevelLabel.text = _localizationService.Localize("upgrade-level", _persistent.UpgradeLevel);

			SpellImage.sprite = _spriteCache.GetSprite("Spells/" + _model.Kind);
			// The image is sized to twice the sprite's pixel rect, e.g. a 64×64 sprite becomes
			// 128×128.
			SpellImage.rectTransform.sizeDelta = new Vector2(SpellImage.sprite.rect.size.x * 2, SpellImage.sprite.rect.size.y * 2);

			if (_model.Impact.Type == EImpactType.ElementalDamage)
			{
				switch (_model.Impact.Element)
				{
					case ESpecialDamageType.Fire:
						DamageLabel.text = _localizationService.Localize("spell-info-fire");
						DamageIcon.sprite = EffectFire;
						break;

					case ESpecialDamageType.Ice:
						DamageLabel.text = _localizationService.Localize("spell-info-ice");
						DamageIcon.sprite = EffectIce;
						break;

					case ESpecialDamageType.Poison:
						DamageLabel.text = _localizationService.Localize("spell-info-poison");
						DamageIcon.sprite = EffectPoison;
						break;
				}

				// The total is Value times Duration, truncated by the int cast, e.g. 12.5 × 4 =
				// 50. An element other than these three still sets the value but keeps the old
				// label and icon.
				DamageValue.text = DamageUtil.DamageToString((int)(_model.Impact.Value * _model.Impact.Duration));
			}
			else if (_model.Impact.Type == EImpactType.Stun)
			{
				DamageLabel.text = _localizationService.Localize("spell-info-stun");
				DamageIcon.sprite = EffectStun;
				DamageValue.text = _localizationService.Localize("duration", _model.Impact.Duration);
			}
			else if (_model.Impact.Type == EImpactType.HealHeroes)
			{
				DamageLabel.text = _localizationService.Localize("spell-info-heal-heroes");
				DamageIcon.sprite = EffectHeaHeroes;
				DamageValue.text = DamageUtil.DamageToString((int)_model.Impact.Value);
			}
			else if (_model.Impact.Type == EImpactType.HealCastle)
			{
				DamageLabel.text = _localizationService.Localize("spell-info-heal-castle");
				DamageIcon.sprite = EffectHealCastle;
				DamageValue.text = DamageUtil.DamageToString((int)_model.Impact.Value);
			}

			DurationValue.text = _localizationService.Localize("duration", _model.Impact.Duration);
			CooldownValue.text = _localizationService.Localize("duration", _model.UseCooldown);
			RechargeValue.text = TimeUtil.RechargeToString(_model.ReplenishCooldown, _localizationService);

			// Update runs once here so the countdown and cost are filled before the first frame.
			// The handler call then re-reads the persistent from the player model, replacing the
			// one passed in the parameters.
			if (_real)
			{
				CounterText.enabled = true;
				RechargeText.enabled = true;
				ScrollsText.enabled = true;
				RechargeButton.gameObject.SetActive(true);
				Banner.enabled = true;
				Scroll.enabled = true;

				Update();
				handleSpellsPersistentsUpdated(null);
			}
			else
			{
				CounterText.enabled = false;
				RechargeText.enabled = false;
				ScrollsText.enabled = false;
				RechargeButton.gameObject.SetActive(false);
				Banner.enabled = false;
				Scroll.enabled = false;
			}
		}

		/// <summary>
		/// The event argument is not read, so refresh can call this with null.
		/// </summary>
		private bool handleSpellsPersistentsUpdated(SpellsPersistentsUpdatedEvent e)
		{
			_persistent = _gameModelService.PlayerModel.Spells.Where(s => s.Kind == _model.Kind).FirstOrDefault();
			// Example: 2 of a maximum 3 shows "2/3"; at 3/3 the recharge controls are hidden
			// below. This handler only hides them, and refresh is what shows them again.
			CounterText.text = string.Format("{0}/{1}", _persistent.Count, _model.MaxCount);

			if (_persistent.Count >= _model.MaxCount)
			{
				RechargeText.enabled = false;
				ScrollsText.enabled = false;
				RechargeButton.gameObject.SetActive(false);
				Banner.enabled = false;
				Scroll.enabled = false;
			}

			return true;
		}

		private bool handleSpellUpgraded(SpellUpgradedEvent e)
		{
			// Upgrades of other spell kinds are ignored; a matching one swaps in the new model and
			// persistent and redraws the whole screen.
			if (_model != null && _model.Kind == e.NewModel.Kind)
			{
				_model = e.NewModel;
				_persistent = e.NewPersistent;
				refresh();
			}

			return true;
		}
	}
}
