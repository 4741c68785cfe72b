/*
 * Fills a weapon card from a weapon definition and the player's matching persistent record.
 * SetModel finds the record, and refresh draws damage, level, artwork, special effect, range pips
 * and floor banner, then recomputes the upgrade marker. SetMode chooses how the card is shown and
 * runs refresh again, so model and mode may be set in either order. A WeaponUpgradedEvent
 * subscription, opened in Start and disposed in OnDestroy, swaps in the upgraded definition.
 * Remove gives the card's tower floor to an owned weapon of the same zone type.
 */
using System;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zenject;

namespace Assets.Scripts.UI.TowerMenu
{
    public class WeaponCardBehaviour : TaggedTouchHandlerBehaviour
    {
        public Text Damage;
        public Text SpecialDamage;
        public Text WeaponLevel;
        public System.Collections.Generic.List<Image> RangeImages;
        public Image SpecialIconWeapon;
        public Image WeaponImage;
        public Image EmptyBg;

        public Sprite WeaponEffectFire;
        public Sprite WeaponEffectIce;
        public Sprite WeaponEffectPoison;
        public Sprite WeaponEffectStun;
        public Sprite WeaponEffectPenetration;
        
        public Sprite RangeFullSprite;
        public Sprite RangeHalfSprite;
        public Sprite RangeNoneSprite;

        public Image BannerMini;
        public Sprite BannerMiniMortar;
        public Sprite BannerMiniBallista;
        public Sprite BannerMiniRifle;
        public Sprite BannerMiniBow;

        public Image UpgradeIcon;

        /// <summary>
        /// Public, so Unity serializes it and the inspector can set it; only BlueRoster enables the
        /// upgrade marker.
        /// </summary>
        public WeaponCardMode _mode;

        private WeaponModel _model;
        private WeaponPersistentModel _persistent;
        private GameObject _weaponImage;
        private SpriteCache _spriteCache;
        private GameModelService _gameModelService;
        private BalanceService _balanceService;
        private SubscriptionHolder _subscriptions;
        
        #region Lifecycle

        [Inject]
        public void Inject(SpriteCache spriteCache, GameModelService gameModelService, BalanceService balanceService)
        {
            _spriteCache = spriteCache;
            _gameModelService = gameModelService;
            _balanceService = balanceService;
        }

        public void Start()
        {
            // Because the subscription is opened here and not in Inject, no upgrade events arrive
            // before Start runs.
            _subscriptions = new SubscriptionHolder(_eventService);
			_subscriptions.Subscribe<WeaponUpgradedEvent>(handleWeaponUpgraded, null);
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }

        public void SetModel(WeaponModel model)
        {
            _model = model;

            if (_model != null)
            {
                _persistent = _gameModelService.PlayerModel.Weapons.Where(d => d.Kind == _model.Kind).FirstOrDefault();
            }

            refresh();
        }

        public void SetMode(WeaponCardMode mode)
        {
            _mode = mode;

            // Every mode removes the EventTrigger component; only TowerMenu shows the mini floor
            // banner.
            switch(mode)
            {
                case WeaponCardMode.TowerMenu:
                    {
                        BannerMini.enabled = true;
                        GameObject.Destroy(gameObject.GetComponent<EventTrigger>());
                    }
                    break;
                case WeaponCardMode.PurpleRoster:
                    {
                        BannerMini.enabled = false;
                        GameObject.Destroy(gameObject.GetComponent<EventTrigger>());
                    }
                    break;
                case WeaponCardMode.BlueRoster:
                    {
                        BannerMini.enabled = false;
                        GameObject.Destroy(gameObject.GetComponent<EventTrigger>());
                    }
                    break;
            }

            refresh();
        }

        public void RemoveButton()
        {
            GameObject.Destroy(gameObject.GetComponent<Button>());
        }

        public void Remove()
        {
            // Takes the first owned weapon whose definition shares this card's zone type; that can
            // be this card's own weapon if it comes first in the list.
            WeaponModel sameFloorWeapon = _gameModelService.PlayerModel.Weapons.Select(w => _gameModelService.GetWeapon(w.Kind)).Where(w => w.ZoneType == _model.ZoneType).FirstOrDefault();
            TowerZoneModel towerZone = _gameModelService.PlayerModel.TowerZones.Where(z => z.ZoneType == _model.ZoneType).FirstOrDefault();
            // The floor keeps a weapon of the right type, but its assignment is marked not
            // visible.
            towerZone.AssignedWeapon = sameFloorWeapon.Kind;
            towerZone.VisibleAssignment = false;
        }

        #endregion

        private void refresh()
        {
            if(_model == null)
            {
                foreach(Transform child in gameObject.transform)
                {
                    if (child != EmptyBg.gameObject.transform)
                        Destroy(child.gameObject);
                }
                return;
            }

            // A filled card hides the empty background, which the null branch above keeps as the
            // only child.
            EmptyBg.enabled = false;
            Damage.text = DamageUtil.DamageToString(_model.Damage);
            WeaponLevel.text = string.Format("{0}", _model.PlayerLevel);
            WeaponImage.sprite = _spriteCache.GetSprite("Weapons/" + _model.Kind);
            
            // The image is sized to twice the sprite's pixel rect: a 40x30 sprite becomes 80x60. A
            // missing sprite keeps the previous size.
            if(WeaponImage.sprite != null)
                WeaponImage.rectTransform.sizeDelta = new Vector2(WeaponImage.sprite.rect.size.x * 2f, WeaponImage.sprite.rect.size.y * 2f);

            // Armor penetration takes priority over any impact, so a weapon with both shows only
            // penetration.
            bool hasSpecial = _model.Impact != null || _model.ArmorPenetration > 0;
            SpecialIconWeapon.enabled = hasSpecial;
            SpecialDamage.enabled = hasSpecial;

            if (hasSpecial)
            {
                if (_model.ArmorPenetration > 0)
                {
                    // Level 1 shows I, and any higher level shows II.
                    SpecialDamage.text = _model.ArmorPenetration == 1 ? "I" :"II";
                    SpecialIconWeapon.sprite = WeaponEffectPenetration;
                }
                else if (_model.Impact.Type == EImpactType.ElementalDamage)
                {                    
                    // Total elemental damage is value times duration, truncated: 4 for 2.5 gives
                    // 10.
                    SpecialDamage.text = DamageUtil.DamageToString((int)(_model.Impact.Value * _model.Impact.Duration));
                    switch (_model.Impact.Element)
                    {
                        case ESpecialDamageType.Fire: SpecialIconWeapon.sprite = WeaponEffectFire; break;
                        case ESpecialDamageType.Ice: SpecialIconWeapon.sprite = WeaponEffectIce; break;
                        case ESpecialDamageType.Poison: SpecialIconWeapon.sprite = WeaponEffectPoison; break;
                    }
                }
                else if (_model.Impact.Type == EImpactType.Stun)
                {
                    // Stun shows its apply chance as a rounded percent: 0.25 becomes 25%.
                    SpecialDamage.text = string.Format("{0}%", Mathf.RoundToInt(_model.Impact.ApplyChance * 100f));
                    SpecialIconWeapon.sprite = WeaponEffectStun;
                }
            }
            
            // The loop runs over RangeImages, so _model.Range needs at least as many entries;
            // values other than 0, 1 and 2 leave that pip unchanged.
            for (int i = 0; i < RangeImages.Count; i++)
            {
                switch (_model.Range[i])
                {
                    case 0: RangeImages[i].sprite = RangeNoneSprite; break;
                    case 1: RangeImages[i].sprite = RangeHalfSprite; break;
                    case 2: RangeImages[i].sprite = RangeFullSprite; break;
                }
            }

            switch (_model.ZoneType)
            {
                case EZoneType.Mortar: BannerMini.sprite = BannerMiniMortar; break;
                case EZoneType.Ballista: BannerMini.sprite = BannerMiniBallista; break;
                case EZoneType.Rifle: BannerMini.sprite = BannerMiniRifle; break;
                case EZoneType.Bow: BannerMini.sprite = BannerMiniBow; break;
            }

            refreshUpgradeIcon();
        }

        private void refreshUpgradeIcon()
        {
            UpgradeIcon.enabled = _model != null
                && _mode == WeaponCardMode.BlueRoster
                && WeaponUpgradeBehaviour.UpgradePossible(_balanceService, _gameModelService, _model, _persistent);
            // The rename is one-way; the name stays after the marker is later hidden.
            if (UpgradeIcon.enabled)
                name = "UpgradeWeaponCardReady";
        }

		private bool handleWeaponUpgraded(WeaponUpgradedEvent e)
        {
			// Unity's overloaded null check is true for a destroyed component, so events delivered
			// after destruction are ignored.
			if (this != null && gameObject != null && _model != null && _model.Kind == e.NewModel.Kind)
			{
				// Only the definition is replaced; refresh then redraws the card and recomputes
				// the upgrade marker.
				_model = e.NewModel;
				refresh();
			}
			return true;
        }
    }
}
