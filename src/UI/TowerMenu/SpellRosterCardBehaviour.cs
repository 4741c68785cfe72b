/*
 * Drives one spell card in the tower-menu spell roster. SetModel stores a spell definition, finds
 * the player's persistent record of the same kind, and refresh fills in the count, cooldown,
 * artwork and effect texts. When none are left, the card darkens and Update counts the replenish
 * cooldown down each frame. Event handlers repeat the same lookup and refresh when spell
 * persistents change or a spell is upgraded. The upgrade marker is recomputed only by SetMode and
 * the upgrade handler, so SetMode should follow SetModel.
 */
using System;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Managers;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zenject;

namespace Assets.Scripts.UI.TowerMenu
{
    public class SpellRosterCardBehaviour : TaggedTouchHandlerBehaviour
    {
        public Text SpecialDamage;
        public Text ReloadLabel;
        public Text CountLabel;
        public Image SpecialIconWeapon;
        public Image SpellImage;
        public Image EmptyBg;
        public Image AssignedBg;
        public Image Dark;
        public Text Timer;
        public Image UpgradeIcon;

        public Sprite EffectFire;
        public Sprite EffectIce;
        public Sprite EffectPoison;
        public Sprite EffectStun;
        public Sprite EffectHealCastle;
        public Sprite EffectHeaHeroes;

        private RosterMode _mode;

        private SpellModel _model;
        private SpellPersistentModel _persistent;
        /// <summary>
        /// True when the persistent count is zero; it gates the dark overlay, the timer and the
        /// per-frame countdown.
        /// </summary>
        private bool _wasted;

        private SpriteCache _spriteCache;
        private GameModelService _gameModelService;
        private LocalizationService _localizationService;
        private SpellManager _spellManager;
        private BalanceService _balanceService;
        private SubscriptionHolder _subscriptions;
        
        #region Lifecycle
        
        [Inject]
        public void Inject(SpriteCache spriteCache, GameModelService gameModelService, LocalizationService localizationService, SpellManager spellManager, BalanceService balanceService)
        {
            _spriteCache = spriteCache;
            _gameModelService = gameModelService;
            _localizationService = localizationService;
            _spellManager = spellManager;
            _balanceService = balanceService;

            // Subscriptions live from injection until OnDestroy disposes them, so events can
            // arrive before SetModel; both handlers ignore them while _model is null.
            _subscriptions = new SubscriptionHolder(_eventService);
			_subscriptions.Subscribe<SpellsPersistentsUpdatedEvent>(handleSpellsPersistentsUpdated, null);
			_subscriptions.Subscribe<SpellUpgradedEvent>(handleSpellUpgraded, null);
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }

        public void Update()
        {
            if (_persistent != null && _wasted)
            {
                // Remaining cooldown is the stored value minus the seconds since the spell manager
                // last updated, clamped at zero and rounded: 30 stored and 12.4 s elapsed gives
                // 17.6, shown as 18.
                int cdLeft = Mathf.RoundToInt((float)Math.Max(0, _persistent.ReplenishCooldownLeft - (DateTime.Now - _spellManager.LastUpdated).TotalSeconds));
                Timer.text = TimeUtil.CooldownToString(cdLeft);
            }
        }

        public void SetModel(SpellModel model)
        {
            _model = model;
            
            if (_model != null)
            {
                // Keeps the first record whose Kind matches; a null model leaves the previous
                // _persistent in place.
                _persistent = _gameModelService.PlayerModel.Spells.Where(s => s.Kind == _model.Kind).FirstOrDefault();
            }
            
            refresh();
        }

        public void SetMode(RosterMode mode)
        {
            _mode = mode;
            refreshUpgradeIcon();
        }

        #endregion

        private void refresh()
        {
            if(_model == null)
            {
                // An empty card keeps only EmptyBg's object. Unity defers Destroy to the end of
                // the frame, so destroying children while iterating the transform does not disturb
                // the loop.
                foreach(Transform child in this.gameObject.transform)
                {
                    if (child != EmptyBg.gameObject.transform)
                        Destroy(child.gameObject);
                }
                return;
            }

            // refresh relies on _persistent having been found for this kind; a count of zero
            // blanks the count text and shows the timer instead.
            int count = _persistent.Count;
            _wasted = count == 0;
            Dark.enabled = _wasted;
            Timer.enabled = _wasted;
            CountLabel.text = _wasted ? string.Empty : count.ToString();
            renameForTutorial(count);

            // The assigned backdrop needs spells in stock and this kind among the values of
            // AssignedSpells.
            AssignedBg.enabled = !_wasted && _gameModelService.PlayerModel.AssignedSpells.Any(pair => pair.Value == _model.Kind);

            ReloadLabel.text = _localizationService.Localize("weapon-info-cooldown-in-seconds", _model.UseCooldown);
            SpellImage.sprite = _spriteCache.GetSprite("Spells/" + _model.Kind);

            // special effect icons
            {
                // Each branch sets the icon and the text together; an impact type outside these
                // four leaves both as an earlier refresh set them.
                if (_model.Impact.Type == EImpactType.ElementalDamage)
                {
                    switch (_model.Impact.Element)
                    {
                        case ESpecialDamageType.Fire: SpecialIconWeapon.sprite = EffectFire; break;
                        case ESpecialDamageType.Ice: SpecialIconWeapon.sprite = EffectIce; break;
                        case ESpecialDamageType.Poison: SpecialIconWeapon.sprite = EffectPoison; break;
                    }
                    // Shows the total over the effect's duration, truncated by the int cast: value
                    // 2.5 for 3 s gives 7.5, shown as 7. Elements other than the three listed keep
                    // the current icon.
                    SpecialDamage.text = DamageUtil.DamageToString((int)(_model.Impact.Value * _model.Impact.Duration));
                }
                else if (_model.Impact.Type == EImpactType.Stun)
                {
                    SpecialIconWeapon.sprite = EffectStun;
                    SpecialDamage.text = _localizationService.Localize("duration", _model.Impact.Duration);
                }
                else if (_model.Impact.Type == EImpactType.HealHeroes)
                {
                    SpecialIconWeapon.sprite = EffectHeaHeroes;
                    SpecialDamage.text = DamageUtil.DamageToString((int)_model.Impact.Value);
                }
                else if (_model.Impact.Type == EImpactType.HealCastle)
                {
                    SpecialIconWeapon.sprite = EffectHealCastle;
                    SpecialDamage.text = DamageUtil.DamageToString((int)_model.Impact.Value);
                }
            }
        }
        
        private void refreshUpgradeIcon()
        {
            UpgradeIcon.enabled = _model != null 
                && _mode == RosterMode.BlueRoster
                && SpellUpgradeBehaviour.UpgradePossible(_balanceService, _gameModelService, _model, _persistent);
        }

        /// <summary>
        /// Re-reads the record by kind because the player's spell list changed, but leaves the
        /// upgrade marker as it was; returns true in every case.
        /// </summary>
        private bool handleSpellsPersistentsUpdated(SpellsPersistentsUpdatedEvent e)
        {
            if (_model != null)
            {
                _persistent = _gameModelService.PlayerModel.Spells.Where(s => s.Kind == _model.Kind).FirstOrDefault();
                refresh();
            }
            return true;
        }

		private bool handleSpellUpgraded(SpellUpgradedEvent e)
		{
			// Only the card showing the upgraded kind reacts, taking model and persistent straight
			// from the event instead of querying the player model again.
			if (_model != null && _model.Kind == e.NewModel.Kind)
			{
				_model = e.NewModel;
				_persistent = e.NewPersistent;
				refresh();
				refreshUpgradeIcon();
			}

			return true;
		}

        private void renameForTutorial(int count)
        {
            // The rename is one-way: a later refresh with a full count does not restore the old
            // name.
            if(count < _model.MaxCount)// wasted or low amount
            {
                name = "SpellRosterCardLowAmount";
            }
        }
    }
}
