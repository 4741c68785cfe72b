/*
 * Shows a status indicator for one defence zone during battle. Setting DefenceZone picks the
 * indicator sprites by the zone's type. Battle start shows the indicator if the zone has living
 * defenders, and every other battle state hides both the indicator and the critical image. State
 * changes of this zone show the indicator on Idle or NoTarget and hide it on Attack. Any character
 * death hides it once no defenders are left. The subscriptions are released in OnDestroy.
 */
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using EBattleState = Assets.Scripts.Services.Events.EBattleState;

namespace Assets.Scripts.UI.Battle
{
	public class DefenceZoneIndicationPanelBehaviour : MonoBehaviour
	{
	    public Sprite BowsIndicator;
        public Sprite RifleIndicator;
        public Sprite BallistaIndicator;
        public Sprite MortarIndicator;

        /// <summary>
        /// Critical sprites exist only for Bow and Rifle. Ballista and Mortar zones keep whatever
        /// sprite Critical already had.
        /// </summary>
        public Sprite CriticalBowsIndicator;
        public Sprite CriticalRifleIndicator;

	    public Image Critical;
        public Image Indicator;

	    /// <summary>
	    /// Zone state events are ignored until a Started battle state arrives.
	    /// </summary>
	    private bool _battleStarted;

        private SubscriptionHolder _subscriptions;
	    private GameObject _defenceZone;
	    private GameObject _currentIndicator;
	    private GameObject _currentCritical;


	    [Inject]
	    public void Inject(EventService eventService)
        {
            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChangeEvent);
            _subscriptions.Subscribe<DefenceZoneStateChangedEvent>(handleDefenceZoneStateChangedEvent);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDeath);
        }


        /// <summary>
        /// Must be set before battle or death events arrive, because those handlers read
        /// DefenceZoneBehaviour from this object.
        /// </summary>
        public GameObject DefenceZone
	    {
	        get { return _defenceZone; }
            set
            {
                _defenceZone = value;
                pickIndicatorSprites();
            }
	    }

	    public void OnDestroy()
	    {
	        _subscriptions.Dispose();
	    }

        private bool handleDefenceZoneStateChangedEvent(DefenceZoneStateChangedEvent eventArgs)
	    {
	        // Events for other zones, or events outside a battle, are ignored.
	        if (!_battleStarted || eventArgs.DefenceZone != _defenceZone) return true;
	        switch (eventArgs.State)
	        {
	           case EDefenceZoneState.Idle:
	           case EDefenceZoneState.NoTarget: 
                    showIndicator(true);
                    break;
               case EDefenceZoneState.Attack:
                    showIndicator(false);
	                break;
	        }
	        return true;
	    }

        private bool handleBattleStateChangeEvent(BattleStateChangeEvent eventArgs)
	    {
	        switch (eventArgs.State)
	        {
	            // Although default comes first, every state other than Started resets the panel
	            // and hides both images.
	            default: 
                    _battleStarted = false;
                    showIndicator(false);
                    showCritical(false);
	                break;
	            case EBattleState.Started:
	                _battleStarted = true;
	                if (DefenceZone.GetComponent<DefenceZoneBehaviour>().HasAliveDefenders())
	                {
                        showIndicator(true);
	                }
	                break;
	        }
	        return true;
	    }

	    private bool handleCharacterDeath(CharacterDeadEvent e)
	    {
	        // Every death triggers this check, not only deaths of this zone's defenders, and it
	        // also runs outside battle.
	        if (!DefenceZone.GetComponent<DefenceZoneBehaviour>().HasAliveDefenders())
	        {
	            // This only hides the indicator. Showing it again depends on later zone state or
	            // battle start events.
	            showIndicator(false);
	        }
	        return true;
	    }

        private void pickIndicatorSprites()
	    {
	        // Zone types not listed here leave both sprites unchanged.
	        switch (_defenceZone.GetComponent<DefenceZoneBehaviour>().TowerZone.ZoneType)
	        {
	            case EZoneType.Bow:
	                Critical.sprite = CriticalBowsIndicator;
	                Indicator.sprite = BowsIndicator;
                    break;
                case EZoneType.Rifle:
                    Critical.sprite = CriticalRifleIndicator;
                    Indicator.sprite = RifleIndicator;
                    break;
                case EZoneType.Ballista:
                    Indicator.sprite = BallistaIndicator;
                    break;
                case EZoneType.Mortar:
                    Indicator.sprite = MortarIndicator;
                    break;
	        }
	       
	    }

        private void showIndicator(bool show)
        {
            Indicator.gameObject.SetActive(show);
        }
        private void showCritical(bool show)
        {
            Critical.gameObject.SetActive(show);
        }
    }
}
