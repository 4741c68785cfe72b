/*
 * Runs the player's spell buttons on the battlefield. A battle start fills the slots from the
 * player's assigned spells. Pressing a button either casts a spell that needs no target at once or
 * enters Casting; a touch on a marked tower floor or battle sector then casts it, and any other
 * touch cancels. During a tactical pause, casts are not applied but stored per slot in
 * _tacticalSpellsDict and announced with TacticalPauseSpellTargetEvent. When the pause ends, every
 * stored cast is applied in turn.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.UI.Battle {
    /**
    * @brief : Класс для показа панели предметов/заклинаний игрока на поле битвы
    * */
    public class SpellsPanelBehaviour : MonoBehaviour {
        public BattleZoneSpellBehaviour[] Spells;
        public VignettingScript TacticBorder;
        /// <summary>
        /// True while a spell that needs a target is waiting for one; _currentIndex is then a valid
        /// slot.
        /// </summary>
        public bool Casting { get; private set; }

        private EventService _eventService;
        private GameModelService _gameModelService;
        private SubscriptionHolder _subscriptions;
        private SpellManager _spellManager;
        private TutorialService _tutorialService;
        private SoundManager _soundManager;
        private TimeService _timeService;

        /// <summary>
        /// Holds -1 when no slot is being aimed; it is used as an index into Spells only while
        /// Casting is true.
        /// </summary>
        private int _currentIndex = -1;
        private bool _showBorder;
        private bool _tacticalPause;
        /// <summary>
        /// Maps a slot index to the target chosen during a tactical pause, with null for spells
        /// without a target. It is created anew by initialize(true), so pause handling and button
        /// presses need a battle start first.
        /// </summary>
        private Dictionary<int, GameObject> _tacticalSpellsDict;
        private bool _battle;

        [Inject]
        public void Inject(SoundManager soundManager, GameModelService gameModelService, EventService eventService,
            TutorialService tutorialService, TimeService timeService, SpellManager spellManager) {
            _soundManager = soundManager;
            _timeService = timeService;
            _gameModelService = gameModelService;
            _eventService = eventService;
            _spellManager = spellManager;
            _tutorialService = tutorialService;
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChangeEvent);
            _subscriptions.Subscribe<ObjectTouchedEvent>(handleObjectTouched);
            _subscriptions.Subscribe<TacticalPauseEvent>(handleTacticalPause);
            _subscriptions.Subscribe<TutorialStatusEvent>(handleTutorialStatusEvent);
        }

        /// <summary>
        /// Any aiming in progress is cancelled before the pause state changes; when the pause ends,
        /// the stored casts are applied.
        /// </summary>
        private bool handleTacticalPause(TacticalPauseEvent e) {
            stopCast();
            TacticBorder.SetActive(e.State);
            _tacticalPause = e.State;
            if (!_tacticalPause)
                checkoutSpellsDictionary();

            return true;
        }

        private bool handleBattleStateChangeEvent(BattleStateChangeEvent e) {
            // Started shows and fills the slots, and any other state closes them. If the tutorial
            // forbids spells they are closed anyway, and a later SpellsPanel tutorial status
            // reopens them while _battle holds.
            initialize(e.State == EBattleState.Started);
            if (!_tutorialService.CanUseSpells()) {
                for (int i = 0; i < Spells.Length; i++) {
                    Spells[i].Close();
                }
            }

            return true;
        }

        private bool handleObjectTouched(ObjectTouchedEvent e) {
            if (!Casting || e.UiTouched) {
                return true;
            }

            // Target touches also wait until the tutorial allows the tactical pause.
            if (!_tutorialService.CanUseTacticalPause()) {
                return true;
            }

            // A valid target casts the aimed slot. Any other touch cancels aiming and, during a
            // pause, also withdraws the cast already stored for that slot.
            if (checkIfObjectEqualsTarget(e.Object)) {
                castSpell(_currentIndex, e.Object);
            }
            else {
                if (_tacticalPause) {
                    deleteSpellFromDict(_currentIndex);
                }
                stopCast();
            }
            return true;
        }

        private bool handleTutorialStatusEvent(TutorialStatusEvent e) {
            if (_battle && e.Status == ETutorialStatus.SpellsPanel) {
                initialize(true);
            }

            return true;
        }

        private void initialize(bool show) {
            // Assigned maps a slot index to a spell kind. Its keys index Spells, so each must be
            // below Spells.Length, and its values are passed to GetSpell and matched against owned
            // spells.
            var assigned = _gameModelService.PlayerModel.AssignedSpells;
            int count = assigned.Count;

            if (show) {
                _battle = true;
                _tacticalSpellsDict = new Dictionary<int, GameObject>();
                for (int i = 0; i < Spells.Length; i++) {
                    Spells[i].Show();
                }

                foreach (var key in assigned.Keys) {
                    SpellModel model = _gameModelService.GetSpell(assigned[key]);
                    // Persistent model is the player's owned entry of the same kind; with none
                    // owned the slot gets no spell, so it ignores presses as an empty slot does.
                    var persistentModel = _gameModelService.PlayerModel.Spells.Find(a => a.Kind == assigned[key]);
                    if (persistentModel != null)
                        Spells[key].SetSpell(model, persistentModel);
                }
            }
            else {
                _battle = false;
                for (int i = 0; i < Spells.Length; i++) {
                    Spells[i].Close();
                }
            }
        }

        /// <summary>
        /// A target counts only when it is the kind of object the aimed spell needs and its target
        /// marker is active in the hierarchy. Unmarked floors and sectors therefore cancel the cast
        /// instead of receiving it.
        /// </summary>
        private bool checkIfObjectEqualsTarget(GameObject target) {
            if (target == null) {
                return false;
            }

            if (Spells[_currentIndex].Model.TargetType == ESpellTargetType.TowerRooms) {
                var defenceZone = target.GetComponent<DefenceZoneSelectorBehaviour>();
                if (defenceZone != null) {
                    if (defenceZone.DefenceZone.GetComponent<DefenceZoneBehaviour>().SpellTargetEffect
                            .activeInHierarchy) {
                        return true;
                    }
                }
            }
            else if (Spells[_currentIndex].Model.TargetType == ESpellTargetType.BattleSectors) {
                var sector = target.GetComponent<BattleZoneSectorBehaviour>();
                if (sector != null) {
                    if (sector.SpellTarget != null && sector.SpellTarget.activeInHierarchy)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Withdraws a stored pause cast by sending the off event for that kind and target, then
        /// dropping the entry; outside a pause or for an empty slot it does nothing.
        /// </summary>
        private void deleteSpellFromDict(int index) {
            if (_tacticalPause && _tacticalSpellsDict.ContainsKey(index)) {
                _eventService.SendMessage(new TacticalPauseSpellTargetEvent(Spells[index].Model.Kind, _tacticalSpellsDict[index], false));
                _tacticalSpellsDict.Remove(index);
            }
        }

        /// <summary>
        /// Reads _currentIndex for the button reset and the end-of-search message before setting it
        /// back to -1, so that order matters.
        /// </summary>
        private void stopCast() {
            if (Casting) {
                Spells[_currentIndex].TacticalUse(false);
                Casting = false;
                _eventService.SendMessage(new SpellSearchTargetEvent(false, Spells[_currentIndex].Model.TargetType));
                Spells[_currentIndex].SetTarget(false);
                _currentIndex = -1;
            }
        }

        private void checkoutSpellsDictionary() {
            // Applies every stored cast in the order the keys were listed. If the battle has
            // ended, the loop stops early and the remaining entries are just cleared.
            var keys = new List<int>(_tacticalSpellsDict.Keys);

            for (int i = 0; i < keys.Count; i++) {
                if (!_battle)
                    break;
                Spells[keys[i]].SetTarget(false);
                Spells[keys[i]].TacticalUse(false);
                _eventService.SendMessage(new TacticalPauseSpellTargetEvent(Spells[keys[i]].Model.Kind, _tacticalSpellsDict[keys[i]], false));
                spellApply(keys[i], _tacticalSpellsDict[keys[i]]);
            }
            _tacticalSpellsDict.Clear();
        }

        private void castSpell(int index, GameObject target = null) {
            // In a pause the cast is stored instead of applied, and replacing a slot's earlier
            // choice first sends the off event for the old target. A null target, as for spells
            // without one, stores the slot without an on event.
            if (_tacticalPause) {
                if (_tacticalSpellsDict.ContainsKey(index)) {
                    _eventService.SendMessage(new TacticalPauseSpellTargetEvent(Spells[index].Model.Kind, _tacticalSpellsDict[index], false));
                    _tacticalSpellsDict[index] = target;
                }
                else {
                    _tacticalSpellsDict.Add(index, target);
                }

                // Casting is cleared directly rather than through stopCast, so SetTarget(false)
                // and TacticalUse(false) are not run for this slot.
                Casting = false;
                if (target != null) {
                    _eventService.SendMessage(new TacticalPauseSpellTargetEvent(Spells[index].Model.Kind, target, true));
                }
                _eventService.SendMessage(new SpellSearchTargetEvent(false, Spells[index].Model.TargetType));
                Spells[index].TacticalUse(true);
                _currentIndex = -1;
            }
            else {
                spellApply(index, target);
            }
        }

        private void spellApply(int index, GameObject target = null) {
            // A spell applied without a target gets UntargetSpell(2) first. The model is read
            // before stopCast resets aiming; then the slot is marked used, its sound is played and
            // the spell goes to SpellManager.
            if (target == null) {
                Spells[index].UntargetSpell(2);
            }

            var spell = Spells[index].Model;
            stopCast();
            Spells[index].SpellUsed();


            _soundManager.SoundPlayByType(spell.SoundKind);
            _spellManager.CastSpell(spell, target);
        }

        public void ButtonTouched(int index) {
            // The click sound plays even when the press is then ignored for an empty slot, a
            // PersistentModel count of zero or a cooldown.
            _soundManager.SoundPlayByType("Button_Click_1");

            var spell = Spells[index].Model;

            if (spell == null || Spells[index].PersistentModel.Count == 0 || Spells[index].OnCooldown)
                return;

            // Если сейчас никакой предмет не применяется
            if (Casting == false) {
                if (spell.TargetType == ESpellTargetType.NoTarget) {
                    // A second press of a no-target slot during a pause withdraws its stored cast;
                    // otherwise the spell casts now, or is stored when paused.
                    if (_tacticalSpellsDict.ContainsKey(index)) {
                        Spells[index].UntargetSpell(1);
                        Spells[index].TacticalUse(false);

                        deleteSpellFromDict(index);
                    }
                    else {
                        Spells[index].UntargetSpell(0);

                        castSpell(index);
                    }
                }
                else {
                    // Spells that need a target start aiming and broadcast the target type being
                    // searched for.
                    _currentIndex = index;
                    Casting = true;
                    _eventService.SendMessage(new SpellSearchTargetEvent(true, spell.TargetType));
                    Spells[index].SetTarget(true);
                }
            }
            // Если предмет использовался и нажата кнопка с ним же
            else if (_currentIndex == index) {
                if (_tacticalPause) {
                    deleteSpellFromDict(_currentIndex);
                }
                stopCast();
            }
            // Если предмет используется и нажались кнопкой с другим типом цели
            else if (spell.TargetType == ESpellTargetType.NoTarget) {
                // If the aimed slot already holds a stored pause cast, aiming ends without
                // stopCast, so its button keeps that state; otherwise aiming is cancelled in full.
                if (!_tacticalSpellsDict.ContainsKey(_currentIndex)) {
                    stopCast();
                }
                else {
                    _eventService.SendMessage(new SpellSearchTargetEvent(false, Spells[_currentIndex].Model.TargetType));
                    _currentIndex = -1;
                    Casting = false;
                }

                if (_tacticalSpellsDict.ContainsKey(index)) {
                    Spells[index].UntargetSpell(1);
                    Spells[index].TacticalUse(false);

                    deleteSpellFromDict(index);

                    _currentIndex = -1;
                    Casting = false;
                }
                else {
                    Spells[index].UntargetSpell(0);
                    castSpell(index);
                }
            }
            // Если предмет используется и нажались кнопкой с таким же типом цели
            else if (Spells[_currentIndex].Model.TargetType == spell.TargetType) {
                // With the same target type, the search stays on and only the aimed slot changes;
                // the old slot keeps its highlight if it holds a stored pause cast.
                if (!(_tacticalPause && _tacticalSpellsDict.ContainsKey(_currentIndex)))
                    Spells[_currentIndex].SetTarget(false);

                Spells[index].SetTarget(true);
                _currentIndex = index;
            }
            // Если предмет используется и нажались кнопкой с некорректным типом цели 
            else {
                // With a different target type, the old search is ended and a new one is started
                // for this spell's type.
                _eventService.SendMessage(new SpellSearchTargetEvent(false, Spells[_currentIndex].Model.TargetType));
                _eventService.SendMessage(new SpellSearchTargetEvent(true, spell.TargetType));
                if (!(_tacticalPause && _tacticalSpellsDict.ContainsKey(_currentIndex)))
                    Spells[_currentIndex].SetTarget(false);
                Spells[index].SetTarget(true);
                _currentIndex = index;
            }
        }
    }
}
