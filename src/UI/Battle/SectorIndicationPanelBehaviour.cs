/*
 * Lights per-weapon indicators on a sector panel while observed tower floors attack the panel's
 * parent object, and shows cooldown fills for mortars and ballistas. Floors are registered through
 * ObserveTowerZone. A floor's state change events switch the indicator for its zone type on while
 * it attacks the parent. They switch it off and end observation when the floor goes idle, loses
 * its target or attacks something else. A battle state other than Started forgets all floors and
 * hides every indicator, while cooldown ticks are not filtered by the observed floors.
 */
using System.Collections.Generic;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.Battle {
    /**
    * @brief : Класс для показа индикаторов на панели секторов
    * */
    public class SectorIndicationPanelBehaviour : MonoBehaviour {
        public GameObject RifleIndicator;
        public GameObject BowsIndicator;
        public GameObject MortarsIndicator;
        public GameObject BallistaIndicator;

        /// <summary>
        /// Only mortars and ballistas have a cooldown fill; ticks for other zone types are ignored.
        /// </summary>
        public Image MortarsCooldown;
        public Image BallistaCooldown;
        
        private SubscriptionHolder _subscriptions;
        /// <summary>
        /// A set, so registering the same floor twice has no extra effect.
        /// </summary>
        private readonly HashSet<GameObject> _observedGameObjects = new HashSet<GameObject>();
        private GameObject _parent;

        [Inject]
        public void Inject(EventService eventService) {
            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChanged);
            _subscriptions.Subscribe<DefenceZoneStateChangedEvent>(handleDefenceZoneStateChanged);
            _subscriptions.Subscribe<WeaponCooldownTickEvent>(handleCooldownTimerTick);
        }

        public void Awake() {
            // Attack targets are compared with this parent object, so the panel needs a parent
            // transform.
            _parent = transform.parent.gameObject;
        }

        public void OnDestroy() {
            _subscriptions.Dispose();
        }

        public void ObserveTowerZone(GameObject towerZone) {
            _observedGameObjects.Add(towerZone);
        }

        private void setIndicatorForTowerFloor(GameObject towerZone, bool show) {
            // Indicators are per zone type, so two observed floors of the same type share one, and
            // the last state change of either decides whether it shows.
            EZoneType type = towerZone.GetComponent<DefenceZoneBehaviour>().TowerZone.ZoneType;
            GameObject indicator = getIndicatorByZone(type);
            if (indicator == null) {
                LogUtil.Debug("Can't set indicator for zone: {0}", type);
                return;
            }

            indicator.SetActive(show);
        }

        private GameObject getIndicatorByZone(EZoneType type) {
            switch (type) {
                case EZoneType.Bow:
                    return BowsIndicator;
                case EZoneType.Rifle:
                    return RifleIndicator;
                case EZoneType.Mortar:
                    return MortarsIndicator;
                case EZoneType.Ballista:
                    return BallistaIndicator;
                default:
                    return null;
            }
        }

        private bool handleBattleStateChanged(BattleStateChangeEvent battleStateChangeEvent) {
            if (battleStateChangeEvent.State != EBattleState.Started) {
                _observedGameObjects.Clear();
                RifleIndicator.SetActive(false);
                BowsIndicator.SetActive(false);
                MortarsIndicator.SetActive(false);
                BallistaIndicator.SetActive(false);
            }

            return true;
        }

        private bool handleDefenceZoneStateChanged(DefenceZoneStateChangedEvent defenceZoneStateChangedEvent) {
            // A floor must be registered before its Attack event for the indicator to show; states
            // other than the three handled change nothing.
            if (_observedGameObjects.Contains(defenceZoneStateChangedEvent.DefenceZone) == false) {
                return true;
            }

            switch (defenceZoneStateChangedEvent.State) {
                case EDefenceZoneState.Idle:
                case EDefenceZoneState.NoTarget:
                    _observedGameObjects.Remove(defenceZoneStateChangedEvent.DefenceZone);
                    setIndicatorForTowerFloor(defenceZoneStateChangedEvent.DefenceZone, false);
                    break;
                case EDefenceZoneState.Attack:
                    // Attacking another object also ends observation, so a later attack on this
                    // parent shows nothing until the floor is registered again.
                    if (defenceZoneStateChangedEvent.CurrentTarget != _parent) {
                        _observedGameObjects.Remove(defenceZoneStateChangedEvent.DefenceZone);
                        setIndicatorForTowerFloor(defenceZoneStateChangedEvent.DefenceZone, false);
                    }
                    else {
                        setIndicatorForTowerFloor(defenceZoneStateChangedEvent.DefenceZone, true);
                    }

                    break;
            }

            return true;
        }

        private bool handleCooldownTimerTick(WeaponCooldownTickEvent cooldownTickEvent) {
            // Percent goes straight into fillAmount, which Image keeps within 0 to 1.
            switch (cooldownTickEvent.ZoneType) {
                case EZoneType.Ballista:
                    BallistaCooldown.fillAmount = cooldownTickEvent.Percent;
                    break;

                case EZoneType.Mortar:
                    MortarsCooldown.fillAmount = cooldownTickEvent.Percent;
                    break;
            }

            return true;
        }
    }
}
