/*
 * Keeps a list of active impacts (buffs, heals, stuns, elemental effects) on characters and
 * squads, and updates them each frame while game time is active. The cast methods route to add
 * methods that reuse a matching impact instead of adding a second one. Finished impacts are pruned
 * after each update pass. Death and squad-destruction events remove the impacts on that target,
 * and any battle-state change finishes and clears them all.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Armory;
using Assets.Scripts.AI.Character;
using static Assets.Scripts.AI.Character.TargetSearcherFactory;
using Assets.Scripts.AI.Impacts;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Managers
{
    public class ImpactManager : ITickable
    {
        private List<IImpact> _impacts = new List<IImpact>();


        private TimeService _timeService;
        private ITargetSearcher _targetSearcher;
        private EventService _eventService;
        private SubscriptionHolder _subscriptions;

        private EffectsManager _effectsManager;



        public ImpactManager(EventService eventService, EffectsManager effectsManager, List<GameObject> sectors, TowerControllerBehaviour tower, TimeService timeService)
        {
            _eventService = eventService;
            _timeService = timeService;
            _effectsManager = effectsManager;
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<SquadDestroyedEvent>(handleSquadDestroyed);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDead);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleChangeState);
        }

        /// <summary>
        /// Each squad in the list gets the impact unless it already has one of the same type. Null
        /// squads are skipped.
        /// </summary>
        public void Cast(ImpactModel impactModel, List<SquadController> targets)
        {
            foreach (var target in targets)
            {
                addSquadImpact(target, impactModel);
            }
        }

        public void SingleCast(ImpactModel impactModel, CharacterBehaviour target)
        {
            addSingleImpact(target, impactModel);
        }

        public void ElementalCast(ImpactModel impactModel, CharacterBehaviour target)
        {
            addElementalImpact(target, impactModel);
        }

        /// <summary>
        /// Nothing advances while the time service is inactive.
        /// </summary>
        public void Tick()
        {
            if (!_timeService.Active)
                return;
            // An impact's Update can shrink the list, for example through RemoveImpact or an event
            // handler. When the count changes, the bound is re-read and the index steps back one.
            // Example: with 3 impacts, if the one at index 1 removes itself, the count becomes 2
            // and j goes back to 0, then to 1, so the former third impact is updated rather than
            // skipped.
            for (int i = _impacts.Count, j = 0; j < i; j++)
            {
                _impacts[j].Update();
                if (_impacts.Count != i)
                {
                    i = _impacts.Count;
                    j--;
                }
            }
            // Finished impacts are removed only after the whole pass, so none is lost from the
            // list mid-loop.
            _impacts.RemoveAll(s => s.IsFinished());
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }

        public void RemoveImpact(ImpactBase impact)
        {
            _impacts.Remove(impact);
        }

        /// <summary>
        /// There is at most one single-target impact per target and type. A repeated cast calls
        /// UpdateImpact on the existing one instead of adding another.
        /// </summary>
        private void addSingleImpact(CharacterBehaviour target, ImpactModel model)
        {
            if (target == null)
                return;

            var impact = getImpact(target, model.Type);
            if (impact == null)
            {
                IImpact instance;
                switch (model.Type)
                {
                    case EImpactType.Stun:
                        instance = new ImpactStun(target, model, _timeService, _eventService, _effectsManager);
                        break;
                    case EImpactType.HealHeroes:
                        instance = new ImpactSpellHealHeroes(target, model, _timeService, _eventService, _effectsManager);
                        break;
                    default:
                        instance = new ImpactSingleBase(target, model, _timeService, _eventService, _effectsManager);
                        break;
                }
                _impacts.Add(instance);
            }
            else
            {
                impact.UpdateImpact(model);
            }
        }

        /// <summary>
        /// Elemental impacts are matched by target and element rather than by type, so different
        /// elements can stack on the same character.
        /// </summary>
        private void addElementalImpact(CharacterBehaviour target, ImpactModel model)
        {
            if (target == null)
                return;

            var impact = findElementalImpact(target, model.Element);
            if (impact == null)
            {
                IImpact instance;
                switch (model.Type)
                {
                    case EImpactType.ElementalDamage:
                        instance = new ImpactElemental(target, model, _timeService, _eventService, _effectsManager);
                        break;
                    default:
                        instance = new ImpactElemental(target, model, _timeService, _eventService, _effectsManager);
                        break;
                }
                _impacts.Add(instance);
            }
            else
            {
                impact.UpdateImpact(model);
            }
        }

        /// <summary>
        /// Squad impacts get a reference to this manager. A repeated cast of a type the squad
        /// already has is ignored, with no refresh.
        /// </summary>
        private void addSquadImpact(SquadController target, ImpactModel model)
        {
            if (target == null)
                return;

            if (!findImpact(target, model.Type))
            {
                IImpact instance;
                switch (model.Type)
                {
                    case EImpactType.AttackBoost:
                        instance = new ImpactAttackBoost(this, target, model, _timeService, _eventService);
                        break;
                    case EImpactType.Heal:
                        instance = new ImpactHeal(this, target, model, _timeService, _eventService);
                        break;
                    default:
                        instance = new ImpactBase(this, target, model, _timeService, _eventService);
                        break;
                }
                _impacts.Add(instance);
            }
        }

        /// <summary>
        /// Returns the first match in list order, skipping null entries.
        /// </summary>
        private IImpact findElementalImpact(object target, ESpecialDamageType element)
        {
            foreach (var imp in _impacts)
            {
                if (imp == null)
                    continue;
                if (imp.CheckTarget(target) && imp.GetModel().Element == element)
                    return imp;
            }
            return null;
        }

        private IImpact getImpact(object target, EImpactType impactType)
        {
            foreach (var imp in _impacts)
            {
                if (imp == null)
                    continue;
                if (imp.CheckTarget(target) && imp.GetModel().Type == impactType)
                    return imp;
            }
            return null;
        }

        private bool findImpact(object target, EImpactType impactType)
        {
            return getImpact(target, impactType) != null;
        }

        private bool handleCharacterDead(CharacterDeadEvent e)
        {
            CharacterBehaviour character = e.Character.GetComponent<CharacterBehaviour>();
            removeImpact(character);
            return true;
        }

        private bool handleSquadDestroyed(SquadDestroyedEvent squadDestroyedEvent)
        {
            removeImpact(squadDestroyedEvent.Squad);
            return true;
        }

        /// <summary>
        /// Matches are copied with ToList before removal, since removing from _impacts while
        /// enumerating the Where query would throw. Delete is called on each impact before it
        /// leaves the list.
        /// </summary>
        private void removeImpact(object character)
        {
            var toRemove = _impacts.Where(s => s.CheckTarget(character)).ToList();
            foreach (var impact in toRemove)
            {
                impact.Delete();
                _impacts.Remove(impact);
            }
        }

        /// <summary>
        /// Every state change, not only the end of a battle, finishes and drops all impacts.
        /// </summary>
        private bool handleBattleChangeState(BattleStateChangeEvent e)
        {
            finishAllImpacts();
            return true;
        }

        private void finishAllImpacts()
        {
            foreach (var impact in _impacts)
            {
                impact.Finish();
            }
            _impacts.Clear();
        }
    }
}
