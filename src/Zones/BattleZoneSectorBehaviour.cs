/*
 * Tracks the characters inside one battle-zone sector and drives its highlights through event-bus
 * messages. Trigger enter and exit calls keep a list of characters in the sector. A
 * `SectorBecomeEmptyEvent` is sent when that list empties, and every sector receives this and the
 * other events. A two-step touch flow runs through the sector: touching a defence-zone selector
 * makes each sector show whether that zone can shoot it, and then touching a sector orders the
 * attack. Attach and Detach place characters in the slots of a `SectorAttachmentsCollection` for
 * the connected squad. `Awake` subscribes through `_eventService`, so `Inject` must have run
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Zones
{
    public class BattleZoneSectorBehaviour : MonoBehaviour
    {
        private SoundManager _soundManager;
        private EventService _eventService;
        private TimeService _timeService;
        private ExternalPrefabFactory _factory;
        private BattleZoneBehaviour _battleZoneBehaviour;

        [Inject]
        public void Inject(SoundManager soundManager, EventService eventService, TimeService timeService, ExternalPrefabFactory factory, BattleZoneBehaviour battleZoneBehaviour)
        {
            _soundManager = soundManager;
            _eventService = eventService;
            _timeService = timeService;
            _factory = factory;
            // Looked up once, by object name, at injection time; it stays null when no such object
            // exists, and every tutorial check below allows for that.
            _tutorial = findTutorial();
            _battleZoneBehaviour = battleZoneBehaviour;
        }

        public int Index = -1;
        public GameObject SpellTarget;
        public Sprite AvailableForAttackSprite;
        public Sprite AvailableForAttackHalfSprite;
        public GameObject HighlightedSector;
        public SpriteRenderer HighlightTactic;
        public SectorIndicationPanelBehaviour IndicationPanel;
        public GameObject TacticalPauseSpell;
        public List<Sprite> TacticalSpells;
        public List<string> TacticalSpellsKinds;
        public GameObject Backlight;

        private const float POSITION_PADDING = 2f;

        private BoxCollider2D _collider;
        private SpriteRenderer _indicationSpriteRenderer;
        private TutorialBehaviour _tutorial;

        /// <summary>
        /// Unity's overloaded equality makes destroyed objects compare equal to null, so
        /// `GetEnemies` filters them out of this list.
        /// </summary>
        private readonly List<GameObject> _enemiesInSector = new List<GameObject>();
        private Animator _animator;

        private SectorAttachmentsCollection _attachments;
        /// <summary>
        /// Keeps the view instance that `Attach` created for each character, so that `Detach` can
        /// hand the same instance back to `_attachments`.
        /// </summary>
        private Dictionary<GameObject, ICharacterView> _characterViewMap = new Dictionary<GameObject, ICharacterView>();

        private SubscriptionHolder _subscriptions;

        private bool _isBattleStarted;
        private DefenceZoneSelectorBehaviour _previousTouchedSelector;
        private SquadController _squad;
        private bool _tacticalPause;
        /// <summary>
        /// Spell visuals spawned during a tactical pause, keyed by spell kind, so that deactivation
        /// can find and destroy the right one.
        /// </summary>
        private Dictionary<string, GameObject> _tacticalSpells = new Dictionary<string, GameObject>();

        //===========================================================
        public void Awake()
        {
            _indicationSpriteRenderer = HighlightedSector.GetComponent<SpriteRenderer>();
            _collider = GetComponent<BoxCollider2D>();
            // Slot layout is built once from the collider's world bounds, inset by
            // `POSITION_PADDING`.
            _attachments = new SectorAttachmentsCollection(_collider.bounds, POSITION_PADDING);
            _animator = HighlightedSector.GetComponent<Animator>();
            // Stays off until a `SelectSector` hint starts the blink animation.
            _animator.enabled = false;
            _subscriptions = new SubscriptionHolder(_eventService);

            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChanged);
            _subscriptions.Subscribe<ObjectTouchedEvent>(handleObjectTouched);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDead);
            _subscriptions.Subscribe<SpellSearchTargetEvent>(handleSpellTargetEvent);
            _subscriptions.Subscribe<TacticalPauseEvent>(handleTacticalPauseEvent);
            _subscriptions.Subscribe<TacticalPauseSpellTargetEvent>(handleTacticalPauseSpellEvent);
            _subscriptions.Subscribe<DumbHintEvent>(handleDumbHint);
            _subscriptions.Subscribe<InBattleSelectEvent>(handleInBattleSelect);
            // Hidden until a spell search for battle sectors enables it.
            SpellTarget.gameObject.SetActive(false);
        }

        public void Start()
        {
            setIndication(ESectorIndication.None);
        }

        //===========================================================
        // Public API

        public void OnTriggerEnter2D(Collider2D other) // calls not every frame
        {
            // Only colliders that carry a `CharacterBehaviour` count as characters.
            if (other.GetComponent<CharacterBehaviour>() != null)
            {
                addEnemy(other.gameObject);
            }
        }

        public void OnTriggerExit2D(Collider2D other)
        {
            if (other.GetComponent<CharacterBehaviour>() != null)
            {
                removeEnemy(other.gameObject);
            }
        }

        public SquadController Squad
        {
            get { return _squad; }
            // Attachments are reset only when a different squad is set; assigning the same squad
            // again keeps every slot.
            set
            {
                // Clear all content when other squad connected
                if (_squad != value)
                {
                    _attachments.Clear();
                    _characterViewMap.Clear();
                }
                _squad = value;
            }
        }

        /// <summary>
        /// Wraps the character in a new view and asks the collection for a free slot, returning its
        /// position, or null when no slot is free. The map is updated only on success.
        /// </summary>
        public Vector3? Attach(GameObject enemy)
        {
            CharacterView characterView = new CharacterView(enemy, _timeService);
            Vector3? pos = _attachments.Attach(characterView);
            if (pos == null)
            {
                LogUtil.Debug("Can't attach enemy {0} to sector {1}", enemy, gameObject);
                return null;
            }
            _characterViewMap[enemy] = characterView;
            return pos;
        }

        /// <summary>
        /// A character that was never attached is ignored; its map entry is left in place.
        /// </summary>
        public void Detach(GameObject enemy)
        {
            ICharacterView characterView;
            if (_characterViewMap.TryGetValue(enemy, out characterView))
            {
                _attachments.Detach(characterView);
            }
        }

        public List<GameObject> GetEnemies()
        {
            return _enemiesInSector.Where(e => e != null).ToList();
        }

        /// <summary>
        /// Setting `Squad` to null resets the slots if a squad was connected, and `clearEnemies`
        /// announces emptiness only when characters were present.
        /// </summary>
        public void Clear()
        {
            Squad = null;
            clearEnemies();
        }

        public void Hide()
        {
            setIndication(ESectorIndication.None);
        }

        public void SetBacklightVisible(bool visible)
        {
            Backlight.SetActive(visible);
        }

        //===========================================================
        // Internal methods

        private void addEnemy(GameObject enemy)
        {
            _enemiesInSector.Add(enemy);
        }

        /// <summary>
        /// The event fires only when this call actually removed the character and left the list
        /// empty. A character reported both by trigger exit and by death therefore triggers it
        /// once.
        /// </summary>
        private void removeEnemy(GameObject enemy)
        {
            var removed = _enemiesInSector.Remove(enemy);
            if (!_enemiesInSector.Any() && removed)
            {
                _eventService.SendMessage(new SectorBecomeEmptyEvent(this));
            }
        }

        private void clearEnemies()
        {
            var removed = _enemiesInSector.Any();
            _enemiesInSector.Clear();
            if (removed)
            {
                _eventService.SendMessage(new SectorBecomeEmptyEvent(this));
            }
        }

        /// <summary>
        /// `None` turns the tactic highlight back on only during a tactical pause, and never turns
        /// it off. Both attack indications hide it so that their sprite shows alone.
        /// </summary>
        private void setIndication(ESectorIndication indication)
        {
            switch (indication)
            {
                case ESectorIndication.None:
                    if (_tacticalPause)
                    {
                        HighlightTactic.enabled = true;
                    }
                    _indicationSpriteRenderer.enabled = false;
                    break;
                case ESectorIndication.AvailableForAttack:
                    HighlightTactic.enabled = false;
                    _indicationSpriteRenderer.enabled = true;
                    _indicationSpriteRenderer.sprite = AvailableForAttackSprite;
                    break;
                case ESectorIndication.AvailableForAttackHalf:
                    HighlightTactic.enabled = false;
                    _indicationSpriteRenderer.enabled = true;
                    _indicationSpriteRenderer.sprite = AvailableForAttackHalfSprite;
                    break;
            }
        }

        //===========================================================
        // handlers

        //===========================================================
        private bool handleTacticalPauseSpellEvent(TacticalPauseSpellTargetEvent e)
        {
            // Every sector receives this event, so each one ignores spells aimed at another
            // sector.
            if (e.Sector != gameObject)
            {
                return true;
            }
            if (e.Active)
            {
                var factoryDesc = FactoryDescriptionBuilder.Prototype(TacticalPauseSpell)
                    .Parent(gameObject)
                    .UseDefaultPrefabPosition()
                    .Build();
                GameObject spell = _factory.Create(factoryDesc);
                // The sprite is picked by the kind's position in `TacticalSpellsKinds`, so the two
                // inspector lists must be kept in the same order.
                spell.GetComponent<SpriteRenderer>().sprite = TacticalSpells[TacticalSpellsKinds.IndexOf(e.Kind)];
                // `Dictionary.Add` rejects a kind already present, so a kind must be deactivated
                // here before it is activated again.
                _tacticalSpells.Add(e.Kind, spell);

                switch (e.Kind)
                {
                    case "poisoned-fog":
                        // По дефаулту
                        break;
                    case "red-moon-light":
                        // This visual is doubled in size and moved 22 local units left of the
                        // prefab's default position.
                        spell.GetComponent<Transform>().localScale = new Vector3(2f, 2f, 1f);
                        spell.GetComponent<Transform>().localPosition -= new Vector3(22, 0f, 0f);
                        break;
                }
            }
            else
            {
                Destroy(_tacticalSpells[e.Kind]);
                _tacticalSpells.Remove(e.Kind);
            }
            return true;
        }

        private bool handleTacticalPauseEvent(TacticalPauseEvent e)
        {
            _tacticalPause = e.State;
            // The tactic highlight follows the pause state directly, whatever indication is
            // showing.
            HighlightTactic.enabled = _tacticalPause;
            return true;
        }

        private bool handleSpellTargetEvent(SpellSearchTargetEvent e)
        {
            if (e.TargetType != ESpellTargetType.BattleSectors)
            {
                return true;
            }
            SpellTarget.SetActive(e.EnableTarget);
            return true;
        }
        private bool handleBattleStateChanged(BattleStateChangeEvent battleStateChangeEvent)
        {
            // Any state other than `Started` counts as not started; the sector then forgets its
            // characters and drops its highlight.
            _isBattleStarted = battleStateChangeEvent.State == EBattleState.Started;
            if (!_isBattleStarted)
            {
                clearEnemies();
                setIndication(ESectorIndication.None);
            }
            return true;
        }

        private bool handleObjectTouched(ObjectTouchedEvent objectTouchedEvent)
        {
            // Touches are ignored while tutorial popup text is still being written.
            if (_tutorial != null && _tutorial.PopupText.HasWrittingText() || objectTouchedEvent.Object == null)
            {
                return true;
            }

            if (!_isBattleStarted || objectTouchedEvent.Casting)
            {
                setIndication(ESectorIndication.None);
                return true;
            }

            // This is the second step of the touch flow: a selector touched earlier is still
            // active, and now this sector was touched.
            if (_previousTouchedSelector != null && _previousTouchedSelector.Active && objectTouchedEvent.Object == gameObject)
            {
                // `Index` 0 gives "Sector1"; the default -1 would give "Sector0".
                string skipID = "Sector" + (Index + 1);
                if (_tutorial == null || (_tutorial != null && !_tutorial.HasSkipSectorClick(skipID)))
                {
                    setIndication(ESectorIndication.None);
                    IndicationPanel.ObserveTowerZone(_previousTouchedSelector.DefenceZone);
                    // The defence zone is ordered to attack this sector. The selector is then
                    // deactivated, so a further touch on the sector does not repeat the order.
                    _previousTouchedSelector.DefenceZone.GetComponent<DefenceZoneBehaviour>().Attack(gameObject, Index);
                    _previousTouchedSelector.Active = false;
                    _eventService.SendMessage(new TutorialButtonEvent(ETutorialClickType.BattleSector, skipID));

                    _soundManager.SoundPlayByType("Button_Click_2");
                    _battleZoneBehaviour.HideAllSectors();
                    _eventService.SendMessage(new InBattleSelectEvent(ESelectKind.SelectSector));
                    return true;
                }
            }

            // While the tutorial waits for a sector click, any other touch leaves the indication
            // as it is.
            if (_tutorial != null && _tutorial.HasWaitSectorClick())
            {
                return true;
            }

            var selector = objectTouchedEvent.Object == null ? null : objectTouchedEvent.Object.GetComponent<DefenceZoneSelectorBehaviour>();
            if (objectTouchedEvent.Object == null || selector == null)
            {
                // The touch was neither an order for this sector nor a selector, so any highlight
                // is cleared.
                setIndication(ESectorIndication.None);
                return true;
            }

            if (_tutorial != null && objectTouchedEvent.Object != null && _tutorial.HasSkipFloorClick(selector.name))
            {
                return true;
            }

            if (!selector.DefenceZone.GetComponent<DefenceZoneBehaviour>().HasAliveDefenders()) // нечего не делаем, если нет живых защитников
            {
                return true;
            }

            // A result of 2 gives the full highlight, 1 the half highlight, and anything else no
            // highlight.
            if (selector.DefenceZone.GetComponent<DefenceZoneBehaviour>().IsCanShoot(Index) == 2)
            {
                setIndication(ESectorIndication.AvailableForAttack);
            }
            else if (selector.DefenceZone.GetComponent<DefenceZoneBehaviour>().IsCanShoot(Index) == 1)
            {
                setIndication(ESectorIndication.AvailableForAttackHalf);
            }
            else
            {
                setIndication(ESectorIndication.None);
            }

            // The selector is remembered even when it cannot shoot here, but only once it has
            // passed the tutorial and living-defender checks.
            _previousTouchedSelector = selector;
            return true;
        }

        private bool handleCharacterDead(CharacterDeadEvent characterDeadEvent)
        {
            // A dying character leaves the sector list and also frees its attachment slot.
            removeEnemy(characterDeadEvent.Character);
            Detach(characterDeadEvent.Character);
            return true;
        }

        private bool handleDumbHint(DumbHintEvent e)
        {
            if (e.Kind == EHintKind.SelectSector)
            {
                // Restarts the "Blick" state from its beginning on the default layer.
                _animator.enabled = true;
                _animator.Play("Blick", -1, 0f);
            }
            else
            {
                // Stopping the animator leaves whatever alpha it last set, so alpha is restored to
                // fully opaque.
                _animator.enabled = false;
                Color c = _indicationSpriteRenderer.color;
                c.a = 1f;
                _indicationSpriteRenderer.color = c;
            }

            return true;
        }

        private bool handleInBattleSelect(InBattleSelectEvent e)
        {
            if (e.SelectKind == ESelectKind.DeselectFloor)
            {
                // Only the indication sprite is hidden; the tactic highlight is not touched.
                _indicationSpriteRenderer.enabled = false;
            }
            return true;
        }

        private TutorialBehaviour findTutorial()
        {
            // `GameObject.Find` returns active objects only.
            GameObject tutorial = GameObject.Find("Tutorial");
            if (tutorial != null)
            {
                return tutorial.GetComponent<TutorialBehaviour>();
            }
            return null;
        }
    }
}
