/*
 * Shows a spell's current stats beside the change the next upgrade level brings, plus the price,
 * the level requirement and whether the upgrade can be bought now. handleInitialize takes the
 * spell model and persistent record from Parameter and calls refresh, which fills every label from
 * BalanceService, LocalizationService and the player's properties. The upgrade button only asks
 * SpellManager to upgrade. The SpellUpgradedEvent subscription made in Inject then swaps in the
 * new model and persistent record and calls refresh again. UpgradePossible repeats the
 * affordability test as a static method, so other code can run it without this screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Assets.Scripts.Services;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Utility;
using Assets.Scripts.Managers;
using Assets.Scripts.Factories;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Models;
using System.Collections.Generic;

namespace Assets.Scripts.UI
{
	public class SpellUpgradeBehaviour : BackstackHandlerBehaviour
	{
		public Text Title;
		public Text Level;
		public Image Image;

		[Space(10)]
		public Text FirstTitle;
		public Text SecondTitle;
		public Text ThirdTitle;
		public Text FourthTitle;

		[Space(10)]
		public Image FirstBg;
		public Image SecondBg;
		public Image ThirdBg;
		public Image FourthBg;

		[Space(10)]
		public Image FirstImage;
		public Image SecondImage;
		public Image ThirdImage;
		public Image FourthImage;

		[Space(10)]
		public Text FirstValue;
		public Text SecondValue;
		public Text ThirdValue;
		public Text FourthValue;

		[Space(10)]
		public Sprite EffectFire;
		public Sprite EffectIce;
		public Sprite EffectPoison;
		public Sprite EffectStun;
		public Sprite EffectHealCastle;
		public Sprite EffectHeaHeroes;

		[Space(10)]
		public Image UpgradeLight;
		public Text UpgradeText;
		public Text GoldText;
		public Text ScrollsText;
		public Image GoldImage;
		public Image ScrollsImage;
		public Image UpgradeButtonLight;
		public Button UprgadeButton;
		/// <summary>
		/// Color of a price text when the player holds at least that amount; NotEnoughColor is used
		/// otherwise.
		/// </summary>
		public Color StandartColor;
		public Color NotEnoughColor;

		/// <summary>
		/// Enabled exactly when the upgrade cannot be bought, the opposite of UpgradeButtonLight.
		/// </summary>
		[Space(10)]
		public Image RedFon;
		public Text TowerLevelText;
		/// <summary>
		/// Shown only when the player's level meets the requirement of the level being shown.
		/// </summary>
		public Image TowerLevelCheck;

		private EventService _eventService;
		private UiService _uiService;
		private LocalizationService _localizationService;
		private SpellManager _spellManager;
		private GameModelService _gameModelService;
		private BalanceService _balanceService;
		private SpriteCache _spriteCache;
		private SubscriptionHolder _subscriptions;

		/// <summary>
		/// Current balance model and persistent record of the spell; both are replaced together
		/// when a SpellUpgradedEvent for the same kind arrives.
		/// </summary>
		private SpellModel _model;
		private SpellPersistentModel _persistent;

		#region Inject

		[Inject]
		public void Inject(
			EventService eventService,
			UiService uiService,
			LocalizationService localizationService,
			SpellManager spellManager,
			GameModelService gameModelService,
			BalanceService balanceService,
			SpriteCache spriteCache)
		{
			_eventService = eventService;
			_uiService = uiService;
			_localizationService = localizationService;
			_spellManager = spellManager;
			_gameModelService = gameModelService;
			_balanceService = balanceService;
			_spriteCache = spriteCache;

			// The holder keeps the SpellUpgradedEvent subscription until handleDestroy disposes
			// it.
			_subscriptions = new SubscriptionHolder(_eventService);
			_subscriptions.Subscribe<SpellUpgradedEvent>(handleSpellUpgraded);

			// Each injection sends the weapon-upgrade tutorial trigger.
			_eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.WeaponUpgrade));
		}

		#endregion

		#region Callbacks

		public void HandleBackButtonClick()
		{
			_uiService.PopBackstack();
		}

		public void HandleUpgradeButtonClick()
		{
			// Nothing is redrawn here; the screen updates only when the resulting
			// SpellUpgradedEvent for this kind reaches handleSpellUpgraded.
			_spellManager.UpgradeSpell(_model.Kind);
		}

		#endregion

		/// <summary>
		/// Uses the same four conditions as canUpgrade in refresh; changing one without the other
		/// makes the button state and outside checks disagree. Example: upgrade level 3 of a
		/// maximum of 5, with a price of "AU" 200 and no "SC" entry. A player with 150 gold gets
		/// false from hasGold alone.
		/// </summary>
		public static bool UpgradePossible(BalanceService balanceService, GameModelService gameModelService, SpellModel model, SpellPersistentModel persistent)
		{
			// True when another level still exists, i.e. the spell is below its maximum.
			bool hasNextLevel = persistent.UpgradeLevel < balanceService.GetSpellMaxUpgradeLevel(model.Kind);
			SpellModel newModel = hasNextLevel ?
				balanceService.GetSpellModel(model.Kind, persistent.UpgradeLevel + 1) : model;

			// At maximum level newModel is the current model, so its own requirement is compared.
			bool hasLevel = gameModelService.PlayerModel.Properties.Level >= newModel.PlayerLevelRequired;
			// At maximum the price is empty, so gold and scrolls stay zero and never block;
			// hasNextLevel alone returns false.
			Dictionary<string, int> prices = hasNextLevel ?
				balanceService.GetSpellUpgradePrice(model.Kind, persistent.UpgradeLevel + 1)
				: new Dictionary<string, int>();

			int gold = 0;
			int scrolls = 0;
			// A missing key leaves the count at 0, so a price with only an "AU" entry needs no
			// scrolls.
			prices.TryGetValue("AU", out gold);
			prices.TryGetValue("SC", out scrolls);
			bool hasGold = gameModelService.PlayerModel.Properties.Gold >= gold;
			bool hasScroll = gameModelService.PlayerModel.Properties.Scrolls >= scrolls;

			return hasLevel && hasNextLevel && hasGold && hasScroll;
		}

		#region Handlers

		protected override void handleInitialize()
		{
			// Precondition: Parameter must be a TowerMenu.TowerMenuSpellInfoParams, because any
			// other type gives null and the next line throws.
			var @params = Parameter as TowerMenu.TowerMenuSpellInfoParams;
			_model = @params.SpellModel;
			_persistent = @params.SpellPersistent;

			refresh();
		}

		protected override void handleDestroy()
		{
			_subscriptions.Dispose();
		}

		#endregion


		#region Methods

		/// <summary>
		/// Wraps the text in a rich-text color tag with a " (+" prefix. The default true picks the
		/// first color, and false picks the second.
		/// </summary>
		private string formatDifference(string difference, bool positive = true)
		{
			if (positive) {
				return "<color=#4cff00ff> (+" + difference + ")</color>";
			}
			return "<color=#ea0033> (+" + difference + ")</color>";
		}

		private void refresh()
		{
			Level.text = _localizationService.Localize("upgrade-spell-level", _persistent.UpgradeLevel);

			// At maximum both the button text and the title show the maximum key instead of the
			// next level number.
			bool hasNextLevel = _persistent.UpgradeLevel < _balanceService.GetSpellMaxUpgradeLevel(_model.Kind);
			UpgradeText.text = _localizationService.Localize(hasNextLevel ? "upgrade-spell-action" : "upgrade-spell-maximum");
			Title.text = hasNextLevel ?
				_localizationService.Localize("upgrade-spell-title", _localizationService.LocalizeName(_model.Kind), _persistent.UpgradeLevel+1)
				: _localizationService.Localize("upgrade-spell-maximum");

			// newModel is the next level's model. At maximum it is _model itself, so every
			// difference check below compares equal values and nothing is appended.
			SpellModel newModel = hasNextLevel ?
				_balanceService.GetSpellModel(_model.Kind, _persistent.UpgradeLevel + 1) : _model;

			TowerLevelText.text = _localizationService.Localize("upgrade-spell-tower-level", newModel.PlayerLevelRequired);
			bool hasLevel = _gameModelService.PlayerModel.Properties.Level >= newModel.PlayerLevelRequired;
			TowerLevelCheck.enabled = hasLevel;

			Dictionary<string, int> prices = hasNextLevel ?
				_balanceService.GetSpellUpgradePrice(_model.Kind, _persistent.UpgradeLevel + 1)
				: new Dictionary<string, int>();

			int gold = 0;
			int scrolls = 0;
			prices.TryGetValue("AU", out gold);
			prices.TryGetValue("SC", out scrolls);

			// A zero cost hides both the number and its icon.
			GoldText.text = gold > 0 ? gold.ToString() : string.Empty;
			ScrollsText.text = scrolls > 0 ? scrolls.ToString() : string.Empty;
			GoldImage.enabled = gold > 0;
			ScrollsImage.enabled = scrolls > 0;

			// Zero costs always pass, since any held amount is at least 0.
			bool hasGold = _gameModelService.PlayerModel.Properties.Gold >= gold;
			bool hasScroll = _gameModelService.PlayerModel.Properties.Scrolls >= scrolls;
			GoldText.color = hasGold ? StandartColor : NotEnoughColor;
			ScrollsText.color = hasScroll ? StandartColor : NotEnoughColor;

			// Same conditions as UpgradePossible.
			bool canUpgrade = hasLevel && hasNextLevel && hasGold && hasScroll;
			UpgradeButtonLight.enabled = canUpgrade;
			UprgadeButton.enabled = canUpgrade;
			RedFon.enabled = !canUpgrade;

			Image.sprite = _spriteCache.GetSprite("Spells/" + _model.Kind);
			// The image rect is set to twice the sprite's pixel size; for example, a 64×48 sprite
			// gives 128×96.
			Image.rectTransform.sizeDelta = new Vector2(Image.sprite.rect.size.x *2, Image.sprite.rect.size.y *2);
			// The first row depends on the impact type. Elemental damage shows the total Value ×
			// Duration, rounded; for example, Value 10 and Duration 3 show 30. An element outside
			// the three cases keeps the previous FirstTitle and FirstImage.
			if (_model.Impact.Type == EImpactType.ElementalDamage) {
				switch (_model.Impact.Element) {
				case ESpecialDamageType.Fire:
					FirstTitle.text = _localizationService.Localize("spell-info-fire");
					FirstImage.sprite = EffectFire;
					break;
				case ESpecialDamageType.Ice:
					FirstTitle.text = _localizationService.Localize("spell-info-ice");
					FirstImage.sprite = EffectIce;
					break;
				case ESpecialDamageType.Poison:
					FirstTitle.text = _localizationService.Localize("spell-info-poison");
					FirstImage.sprite = EffectPoison;
					break;
				}
				FirstValue.text = DamageUtil.DamageToString(Mathf.RoundToInt(_model.Impact.Value * _model.Impact.Duration));

				// The difference is taken between the totals. For example, 10×3=30 now and 12×3=36
				// next appends the formatted 6.
				if(_model.Impact.Value * _model.Impact.Duration != newModel.Impact.Value * newModel.Impact.Duration)
				{
					FirstValue.text += formatDifference(DamageUtil.DamageToString(Mathf.RoundToInt(newModel.Impact.Value * newModel.Impact.Duration
					                                                                - _model.Impact.Value * _model.Impact.Duration)));
				}
			} else if (_model.Impact.Type == EImpactType.Stun) {
				FirstTitle.text = _localizationService.Localize("spell-info-stun");
				FirstImage.sprite = EffectStun;
				FirstValue.text = _localizationService.Localize("duration", _model.Impact.Duration);

				if(_model.Impact.Duration != newModel.Impact.Duration)
				{
					FirstValue.text += formatDifference(_localizationService.Localize("duration", newModel.Impact.Duration
	                                                                - _model.Impact.Duration));
				}
			} else if (_model.Impact.Type == EImpactType.HealHeroes) {
				FirstTitle.text = _localizationService.Localize("spell-info-heal-heroes");
				FirstImage.sprite = EffectHeaHeroes;
				// Healing types show Value alone, with no duration factor.
				FirstValue.text = DamageUtil.DamageToString(Mathf.RoundToInt(_model.Impact.Value));

				if(_model.Impact.Value != newModel.Impact.Value)
				{
					FirstValue.text += formatDifference(DamageUtil.DamageToString(Mathf.RoundToInt(newModel.Impact.Value
	                                                                - _model.Impact.Value)));
				}
			} else if (_model.Impact.Type == EImpactType.HealCastle) {
				FirstTitle.text = _localizationService.Localize("spell-info-heal-castle");
				FirstImage.sprite = EffectHealCastle;
				FirstValue.text = DamageUtil.DamageToString(Mathf.RoundToInt(_model.Impact.Value));

				if(_model.Impact.Value != newModel.Impact.Value)
				{
					FirstValue.text += formatDifference(DamageUtil.DamageToString(Mathf.RoundToInt(newModel.Impact.Value
	                                                                - _model.Impact.Value)));
				}
			}

			// The second row always shows duration, whatever the impact type.
			SecondValue.text = _localizationService.Localize("duration", _model.Impact.Duration);
			if(_model.Impact.Duration != newModel.Impact.Duration)
			{
				SecondValue.text += formatDifference(_localizationService.Localize("duration", newModel.Impact.Duration
                                                                - _model.Impact.Duration));
			}

			ThirdValue.text = _model.MaxCount.ToString();
			if(_model.MaxCount != newModel.MaxCount)
			{
				// MaxCount's difference is shown as a plain integer, without damage formatting.
				ThirdValue.text += formatDifference((newModel.MaxCount - _model.MaxCount).ToString());
			}

			FourthValue.text = TimeUtil.RechargeToString(_model.ReplenishCooldown, _localizationService);
			if(_model.ReplenishCooldown != newModel.ReplenishCooldown)
			{
				// The cooldown difference is passed with positive false, so it takes the second
				// color.
				FourthValue.text += formatDifference(TimeUtil.RechargeToString(newModel.ReplenishCooldown
				                                                               - _model.ReplenishCooldown, _localizationService), false);
			}
		}


		#endregion

		#region Event handlers

		private bool handleSpellUpgraded(SpellUpgradedEvent e)
		{
			// Only events for this spell's kind are handled. The null check skips events that
			// arrive before handleInitialize has set _model.
			if (_model != null && _model.Kind == e.NewModel.Kind) {
				_model = e.NewModel;
				_persistent = e.NewPersistent;
				refresh();
			}
			return true;
		}

		#endregion
	}
}
