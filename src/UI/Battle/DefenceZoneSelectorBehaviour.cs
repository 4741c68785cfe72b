/*
 * Shows a frame sprite over one tower floor to mark it selected during battle, and draws the spell
 * icons placed on that floor during a tactical pause. Assigning DefenceZone picks the frame from
 * the floor's zone type. The Active setter shows or hides the frame and announces a deselect when
 * it goes from on to off. Touch events select this floor when it has living defenders and the
 * battle has started, and other touches clear it except touches on battle sectors. The end of a
 * battle, the start of spell targeting or the loss of all defenders also clears it, and hint
 * events make the frame blink through the Animator.
 */
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.UI.Battle {
    /**
    * @brief Класс для выбора зоны защиты под атаку
    * */
    [RequireComponent(typeof(SpriteRenderer))]
    public class DefenceZoneSelectorBehaviour : MonoBehaviour {
        /// <summary>
        /// Frame sprites are picked by setFrame from the zone type; a zone type with no case leaves
        /// the current sprite unchanged.
        /// </summary>
        public Sprite BowFrame;
        public Sprite RifleFrame;
        public Sprite MortarFrame;
        public Sprite BallistaFrame;
        /// <summary>
        /// While this object is active, the first accepted tap on the floor hides it and reports a
        /// tutorial tower-floor click under this object's name.
        /// </summary>
        public GameObject TutorialBacklight;

        public GameObject TacticalPauseSpell;
        /// <summary>
        /// Paired with TacticalSpellsKinds by index: the sprite at index i is used for the kind at
        /// index i. Every kind that arrives in a pause event must therefore be listed there.
        /// </summary>
        public List<Sprite> TacticalSpells;
        public List<string> TacticalSpellsKinds;

        private SpriteRenderer _spriteRenderer;
        private Animator _animator;
        private SubscriptionHolder _subscriptions;
        private GameObject _defenceZone;
        private ExternalPrefabFactory _factory;
        private EventService _eventService;
        private TutorialBehaviour _tutorial;
        private SoundManager _soundManager;

        /// <summary>
        /// True only while the last battle state received was Started; floors can be selected only
        /// then.
        /// </summary>
        private bool _isBattleStarted;
        private bool _active;
        /// <summary>
        /// Holds one spawned pause spell icon per spell kind; Dictionary.Add throws if the same
        /// kind is activated twice before it is removed.
        /// </summary>
        private Dictionary<string, GameObject> _tacticalSpells = new Dictionary<string, GameObject>();

        /// <summary>
        /// Looks up the tutorial once here and keeps all event subscriptions in one holder, so
        /// OnDestroy can drop them together.
        /// </summary>
        [Inject]
        public void Inject(EventService eventService, ExternalPrefabFactory factory, SoundManager soundManager) {
            _soundManager = soundManager;
            _factory = factory;
            _eventService = eventService;
            _tutorial = findTutorial();

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChanged);
            _subscriptions.Subscribe<ObjectTouchedEvent>(handleObjectTouched);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDeath);
            _subscriptions.Subscribe<TacticalPauseSpellTargetEvent>(handleTacticalPauseSpellEvent);
            _subscriptions.Subscribe<SpellSearchTargetEvent>(handleSpellSearchEvent);
            _subscriptions.Subscribe<DumbHintEvent>(handleDumbHint);
        }

        /// <summary>
        /// Expects an Animator on the same object; it stays off so the blink runs only on a
        /// SelectFloor hint.
        /// </summary>
        public void Awake() {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _animator = GetComponent<Animator>();
            _animator.enabled = false;
        }

        public GameObject DefenceZone {
            get { return _defenceZone; }
            // The assigned object must carry a DefenceZoneBehaviour. The frame sprite is chosen
            // only here, so it follows the zone type at assignment time.
            set {
                _defenceZone = value;
                setFrame(_defenceZone.GetComponent<DefenceZoneBehaviour>().TowerZone.ZoneType);
            }
        }

        public bool Active {
            get { return _active; }
            set {
                // The deselect message goes out only on a true-to-false change, so repeated
                // clears, such as one on every outside touch, send nothing extra.
                if (_active && !value) {
                    _eventService.SendMessage(new InBattleSelectEvent(ESelectKind.DeselectFloor));
                }

                _active = value;
                _spriteRenderer.enabled = value;
            }
        }

        public void OnDestroy() {
            _subscriptions.Dispose();
        }

        public void SetBacklight(bool visible) {
            TutorialBacklight.SetActive(visible);
        }

        private void setFrame(EZoneType type) {
            switch (type) {
                case EZoneType.Bow:
                    _spriteRenderer.sprite = BowFrame;
                    break;
                case EZoneType.Rifle:
                    _spriteRenderer.sprite = RifleFrame;
                    break;
                case EZoneType.Ballista:
                    _spriteRenderer.sprite = BallistaFrame;
                    break;
                case EZoneType.Mortar:
                    _spriteRenderer.sprite = MortarFrame;
                    break;
            }
        }

        private bool handleSpellSearchEvent(SpellSearchTargetEvent e) {
            // A spell starting to search for a target hides the frame; the end of a search leaves
            // the selection as it is.
            if (e.EnableTarget) {
                Active = false;
            }

            return true;
        }

        private bool handleTacticalPauseSpellEvent(TacticalPauseSpellTargetEvent e) {
            // Every selector receives every pause event, so only the one whose object is the
            // event's Sector acts on it.
            if (e.Sector != gameObject) {
                return true;
            }

            if (e.Active) {
                var description = FactoryDescriptionBuilder.Prototype(TacticalPauseSpell)
                    .Parent(gameObject)
                    .UseDefaultPrefabPosition()
                    .Build();

                // The new icon becomes a child of this floor at the prefab's own position, then
                // gets the sprite for its kind.
                var spell = _factory.Create(description);
                spell.GetComponent<SpriteRenderer>().sprite = TacticalSpells[TacticalSpellsKinds.IndexOf(e.Kind)];
                _tacticalSpells.Add(e.Kind, spell);

                switch (e.Kind) {
                    case "heal-heroes":
                        var t = spell.GetComponent<Transform>();
                        // Subtracting (-43, -20, 0) shifts the heal icon right and up: a local
                        // position of (0, 0, 0) becomes (43, 20, 0).
                        t.localPosition = t.localPosition - new Vector3(-43, -20, 0);
                        break;
                }
            }
            else {
                // Deactivation expects the kind to have been activated on this floor; otherwise
                // the indexer throws KeyNotFoundException.
                Destroy(_tacticalSpells[e.Kind]);
                _tacticalSpells.Remove(e.Kind);
            }

            return true;
        }

        private bool handleBattleStateChanged(BattleStateChangeEvent battleStateChangeEvent) {
            // Any state other than Started clears the selection.
            _isBattleStarted = battleStateChangeEvent.State == EBattleState.Started;
            if (_isBattleStarted == false) {
                Active = false;
            }

            return true;
        }

        /// <summary>
        /// The checks run in order. A missing floor, tutorial text still being typed, this floor
        /// being marked to skip, or a missing renderer each leave the selection untouched. A touch
        /// while casting or on UI clears it.
        /// </summary>
        private bool handleObjectTouched(ObjectTouchedEvent objectTouchedEvent) {
            if (_defenceZone == null) {
                return true;
            }

            if (_tutorial != null && (_tutorial.PopupText.HasWrittingText() || _tutorial.HasSkipFloorClick(name))) {
                return true;
            }

            if (_spriteRenderer == null) {
                return true;
            }

            if (objectTouchedEvent.Casting || objectTouchedEvent.UiTouched) {
                Active = false;
                return true;
            }

            var defenceZoneBehaviour = _defenceZone.GetComponent<DefenceZoneBehaviour>();
            // Selection needs living defenders here, a touch on some floor selector and a started
            // battle. Touching this floor selects it, and touching another floor clears this one.
            if (defenceZoneBehaviour.HasAliveDefenders() &&
                    objectTouchedEvent.Object != null &&
                        objectTouchedEvent.Object.GetComponent<DefenceZoneSelectorBehaviour>() != null &&
                            _isBattleStarted) {
                if (objectTouchedEvent.Object == gameObject) {
                    if (TutorialBacklight.activeSelf) {
                        SetBacklight(false);
                        _eventService.SendMessage(new TutorialButtonEvent(ETutorialClickType.TowerFloor, name));
                    }

                    Active = true;
                    // Selecting plays the click sound and announces SelectFloor; the frame becomes
                    // visible through the Active setter.
                    _soundManager.SoundPlayByType("Button_Click_1");
                    _eventService.SendMessage(new InBattleSelectEvent(ESelectKind.SelectFloor));
                }
                else {
                    Active = false;
                }
            }
            else if (objectTouchedEvent.Object == null || objectTouchedEvent.Object.GetComponent<BattleZoneSectorBehaviour>() == null) {
                Active = false;
            }

            return true;
        }

        private bool handleCharacterDeath(CharacterDeadEvent e) {
            // Any character's death rechecks this floor; the DefenceZone getter result is used
            // without a null check, so a floor must be assigned.
            if (DefenceZone.GetComponent<DefenceZoneBehaviour>().HasAliveDefenders() == false) {
                Active = false;
            }

            return true;
        }

        private bool handleDumbHint(DumbHintEvent e) {
            // The hint blinks the frame of every floor that has living defenders and is not
            // attacking, whether selected or not. It enables the renderer directly instead of
            // through Active, so no select message is sent, and Play restarts "Blick" from its
            // beginning.
            if (e.Kind == EHintKind.SelectFloor) {
                var behaviour = _defenceZone.GetComponent<DefenceZoneBehaviour>();
                if (behaviour.HasAliveDefenders() && behaviour.State != EDefenceZoneState.Attack) {
                    _spriteRenderer.enabled = true;
                    _animator.enabled = true;
                    _animator.Play("Blick", -1, 0f);
                }
            }
            else {
                _animator.enabled = false;
                // The hint lit the frame of floors not selected too, so it shows again only while
                // selected. Stopping the animator can leave the frame at whatever alpha "Blick"
                // reached, so alpha is forced back to fully opaque.
                _spriteRenderer.enabled = _active;
                var color = _spriteRenderer.color;
                color.a = 1f;
                _spriteRenderer.color = color;
            }

            return true;
        }

        private TutorialBehaviour findTutorial() {
            // Searched by object name once, during injection; with no such object, the tutorial
            // checks in the touch handler are skipped.
            var tutorial = GameObject.Find("Tutorial");
            return tutorial != null ? tutorial.GetComponent<TutorialBehaviour>() : null;
        }
    }
}
