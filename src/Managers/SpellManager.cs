/*
 * Casts battle spells by kind and keeps the player's spell charges in step with the backend.
 * Initialize builds one GameTimer per spell kind below its max count, and Tick polls them; when
 * one fires, the manager requests fresh spell state. Each backend reply replaces the player
 * model's spells, rebuilds the timers through Initialize and sends SpellsPersistentsUpdatedEvent.
 * Battle start clears the timers, and every other battle state uploads the local spell list.
 * Buying charges and upgrading also go through the backend client, with callbacks that update the
 * player's resources.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Managers
{
    public class SpellManager : ITickable, IDisposable
    {
        /// <summary>
        /// Catalog name passed to the backend's shared Upgrade call.
        /// </summary>
        private const string SPELLS_CATALOG = "Spell";
        /// <summary>
        /// Added to the target's y position to place spell effects.
        /// </summary>
        private const float FX_OFFSET_Y = -5.0f;

        private EventService _eventService;
        private BulletFactory _factory;
        private ImpactManager _impactManager;
        private GameModelService _gameModelService;
        private EffectsManager _effectManager;
        private IBackendClient _backendClient;
        private TimeService _timeService;
        private BalanceService _balanceService;
        private SubscriptionHolder _subscriptions;
        /// <summary>
        /// Set by every spell-state request and cleared in its callback; while it is set, Tick
        /// starts no new request.
        /// </summary>
        private bool _requested;
        /// <summary>
        /// Blocks a second charge purchase until the first reply arrives.
        /// </summary>
        private bool _buying;
        /// <summary>
        /// Holds a replenish timer only for kinds that are below their max count.
        /// </summary>
        private Dictionary<string, GameTimer> _timers = new Dictionary<string, GameTimer>();

        /// <summary>
        /// Set from Initialize's argument; backend replies pass DateTime.Now.
        /// </summary>
        public DateTime LastUpdated { get; private set; }

        public SpellManager(
            EventService eventService,
            ImpactManager impactManager,
            TimeService timeService,
            GameModelService gameModelService,
            EffectsManager effectManager,
            IBackendClient backendClient,
            BalanceService balanceService)
        {
            _eventService = eventService;
            _impactManager = impactManager;
            _gameModelService = gameModelService;
            _effectManager = effectManager;
            _backendClient = backendClient;
            _timeService = timeService;
            _balanceService = balanceService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChanged);
        }

        /// <summary>
        /// Unknown kinds do nothing. The target depends on the kind: a defence zone selector for
        /// heal-heroes, a battle sector for the three damage spells, and nothing for heal-castle.
        /// </summary>
        public void CastSpell(SpellModel spellModel, GameObject target)
        {
            switch (spellModel.Kind)
            {
                case "heal-heroes":
                    castHealHeroes(spellModel, target);
                    break;
                case "heal-castle":
                    castHealCastle(spellModel);
                    break;
                case "poisoned-fog":
                    castPoisonedFog(spellModel, target);
                    break;
                case "red-moon-light":
                    castRedMoonLight(spellModel, target);
                    break;
                case "stunning":
                    castStunning(spellModel, target);
                    break;
            }
        }

        /// <summary>
        /// A spell at max count loses its timer, and one below max gets a fresh timer from its
        /// remaining cooldown. Kinds missing from the model keep any timer they already had.
        /// </summary>
        public void Initialize(DateTime persistentsLastUpdated)
        {
            LastUpdated = persistentsLastUpdated;
            List<SpellPersistentModel> models = _gameModelService.PlayerModel.Spells;
            foreach (SpellPersistentModel model in models)
            {
                if (model.Count < _gameModelService.GetSpell(model.Kind).MaxCount)
                {
                    _timers[model.Kind] = new GameTimer(_timeService, model.ReplenishCooldownLeft, true);
                }
                else
                {
                    _timers.Remove(model.Kind);
                }
            }
        }

        /// <summary>
        /// At most one request is made per tick. The break also ends the enumeration, since the
        /// reply's Initialize may change _timers.
        /// </summary>
        public void Tick()
        {
            if (_requested)
            {
                return;
            }

            foreach (KeyValuePair<string, GameTimer> pair in _timers)
            {
                if (pair.Value.Update())
                {
                    requestSpellsPersistents();
                    break;
                }
            }
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            _timers.Clear();
        }

        /// <summary>
        /// An error is only logged, leaving the model and timers as they were. On success, each
        /// non-null part of the result replaces the local value, and a scroll change is also
        /// announced to the UI.
        /// </summary>
        public void BuySpellCharge(string kind)
        {
            if (_buying)
            {
                return;
            }

            _buying = true;
            _backendClient.BuySpellCharge(kind, (string error, BuySpellChargeResult result) =>
            {
                _buying = false;

                if (error != null)
                {
                    Debug.LogError(error);
                    return;
                }

                if (result != null)
                {
                    if (result.SpellsPersistents != null)
                    {
                        _gameModelService.PlayerModel.Spells = result.SpellsPersistents;
                    }

                    if (result.NewPlayerScrolls != null)
                    {
                        _gameModelService.PlayerModel.Properties.Scrolls = (int)result.NewPlayerScrolls;
                        _eventService.SendMessage(new UIMainResourcesChangeEvent(scrolls: result.NewPlayerScrolls));
                    }
                }

                Initialize(DateTime.Now);

                _eventService.SendMessage(new SpellsPersistentsUpdatedEvent());
            });
        }

        /// <summary>
        /// Nothing guards against overlapping calls, and the timers are not rebuilt. The backend's
        /// gold, food and scrolls replace the local values, while the spell's level is raised
        /// locally.
        /// </summary>
        public void UpgradeSpell(string kind)
        {
            _backendClient.Upgrade(kind, SPELLS_CATALOG, (string error, UpgradeResult result) =>
            {
                if (error != null) {
                    Debug.LogError(error);
                    return;
                }

                if (result != null)
                {
                    _gameModelService.PlayerModel.Properties.Gold = result.AU;
                    _gameModelService.PlayerModel.Properties.Food = result.FD;
                    _gameModelService.PlayerModel.Properties.Scrolls = result.SC;

                    _eventService.SendMessage(new UIMainResourcesChangeEvent(gold: result.AU, food: result.FD, scrolls: result.SC));

                    SpellPersistentModel spell = _gameModelService.PlayerModel.Spells
                        .Where(d => d.Kind == kind).FirstOrDefault();
                    // Compared before the increment, against the old level's max. A full spell is
                    // refilled to the new max, e.g. 3/3 with a new max of 4 becomes 4/4; a partial
                    // spell keeps its count.
                    bool isMaxCount = spell.Count == _balanceService.GetSpellModel(kind, spell.UpgradeLevel).MaxCount;
                    spell.UpgradeLevel++;
                    SpellModel nextLevelSpellModel = _balanceService.GetSpellModel(kind, spell.UpgradeLevel);

                    if (isMaxCount)
                    {
                        spell.Count = _balanceService.GetSpellModel(kind, spell.UpgradeLevel).MaxCount;
                    }

                    bool isUpgradingToMaxLevel = _balanceService.GetSpellMaxUpgradeLevel(kind) == spell.UpgradeLevel;
                    _eventService.SendMessage(new SpellUpgradedEvent(nextLevelSpellModel, spell, isUpgradingToMaxLevel));
                }
            });
        }

        /// <summary>
        /// Uploads the local spell list at the end of a battle.
        /// </summary>
        private void saveSpellsPersistents()
        {
            List<SpellPersistentModel> spells = _gameModelService.PlayerModel.Spells;
            updateSpellsPersistents(spells);
        }

        /// <summary>
        /// Passes null in place of the local list when a replenish timer fires.
        /// </summary>
        private void requestSpellsPersistents()
        {
            updateSpellsPersistents(null);
        }

        /// <summary>
        /// _requested is cleared first, so Tick resumes even after an error. A null result keeps
        /// the local list, but the timers are still rebuilt and the event is still sent.
        /// </summary>
        private void updateSpellsPersistents(List<SpellPersistentModel> spells)
        {
            _requested = true;
            _backendClient.UpdateSpellsPersistents(spells, (string err, List<SpellPersistentModel> result) =>
            {
                _requested = false;

                if (err != null)
                {
                    Debug.LogError(err);
                    return;
                }

                if (result != null)
                {
                    _gameModelService.PlayerModel.Spells = result;
                }

                Initialize(DateTime.Now);

                _eventService.SendMessage(new SpellsPersistentsUpdatedEvent());
            });
        }

        /// <summary>
        /// Applies the heal impact to each character attached to the defence zone the selector
        /// points to.
        /// </summary>
        private void castHealHeroes(SpellModel spellModel, GameObject target)
        {
            DefenceZoneSelectorBehaviour selector = target.GetComponent<DefenceZoneSelectorBehaviour>();
            DefenceZoneBehaviour zone = selector.DefenceZone.GetComponent<DefenceZoneBehaviour>();
            List<GameObject> characters = zone.GetAttachedCharacters();
            foreach (GameObject character in characters)
            {
                CharacterBehaviour characterBehaviour = character.GetComponent<CharacterBehaviour>();
                _impactManager.SingleCast(spellModel.Impact, characterBehaviour);
            }
        }

        private void castHealCastle(SpellModel spellModel)
        {
            InteractiveProperty<int> healthProperty = _gameModelService.PlayerModel.Properties.Health;
            // The impact value is truncated, e.g. 12.7 heals 12.
            int healValue = (int)spellModel.Impact.Value;
            // This is the missing health, capping the reported heal, e.g. max
            // 100, value 90, heal 25 reports 10.
            int missingHealthPoints = healthProperty.MaxValue - healthProperty.Value;
            // Clamped to the maximum, e.g. 90 plus 25 with max 100 gives 100.
            healthProperty.Value = Mathf.Min(healthProperty.Value + healValue, healthProperty.MaxValue);
            _eventService.SendMessage(new TowerHealthChangedEvent(healthProperty.Value, healthProperty.MaxValue, Math.Min(healValue, missingHealthPoints)));
        }

        /// <summary>
        /// Targets without a BattleZoneSectorBehaviour are ignored. Each enemy in the sector takes
        /// the elemental impact, and then one effect plays at the sector.
        /// </summary>
        private void castPoisonedFog(SpellModel spellModel, GameObject target)
        {
            BattleZoneSectorBehaviour zone = target.GetComponent<BattleZoneSectorBehaviour>();
            if (zone == null)
            {
                return;
            }

            List<GameObject> enemies = zone.GetEnemies();
            IEnumerable<CharacterBehaviour> charsBehaviours = enemies
                .Select((GameObject enemy) => enemy.GetComponent<CharacterBehaviour>());

            foreach (CharacterBehaviour enemy in charsBehaviours)
            {
                _impactManager.ElementalCast(spellModel.Impact, enemy);
            }

            createEffectOnSector(target, "PoisonedFog");
        }

        /// <summary>
        /// Each enemy first gets a damage event whose weapon damage is the spell's Value truncated
        /// to int, then the elemental impact; one effect plays for the whole sector.
        /// </summary>
        private void castRedMoonLight(SpellModel spellModel, GameObject target)
        {
            BattleZoneSectorBehaviour zone = target.GetComponent<BattleZoneSectorBehaviour>();
            if (zone == null)
            {
                return;
            }

            List<GameObject> enemies = zone.GetEnemies();
            IEnumerable<CharacterBehaviour> charsBehaviours = enemies
                .Select((GameObject enemy) => enemy.GetComponent<CharacterBehaviour>());

            foreach (CharacterBehaviour enemy in charsBehaviours)
            {
                WeaponModel weaponModel = new WeaponModel() { Damage = (int)spellModel.Value };
                _eventService.SendMessage(new CharacterDamageInflictedEvent(enemy, weaponModel));
                _impactManager.ElementalCast(spellModel.Impact, enemy);
            }

            createEffectOnSector(target, "RedMoonLight");
        }

        /// <summary>
        /// Unlike the other sector spells, the effect is placed per enemy, from that enemy's own
        /// BoxCollider2D.
        /// </summary>
        private void castStunning(SpellModel spellModel, GameObject target)
        {
            BattleZoneSectorBehaviour zone = target.GetComponent<BattleZoneSectorBehaviour>();
            if (zone == null)
            {
                return;
            }

            List<GameObject> enemies = zone.GetEnemies();
            IEnumerable<CharacterBehaviour> charsBehaviours = enemies
                .Select((GameObject enemy) => enemy.GetComponent<CharacterBehaviour>());

            foreach (CharacterBehaviour enemy in charsBehaviours)
            {
                _impactManager.SingleCast(spellModel.Impact, enemy);

                createEffectOnSector(enemy.gameObject, "FxSpellStunning");
            }
        }

        /// <summary>
        /// x is the collider's horizontal center, y is the object's y plus FX_OFFSET_Y, and z is 0,
        /// e.g. y 2 gives −3.
        /// </summary>
        private void createEffectOnSector(GameObject sector, string effectKind)
        {
            BoxCollider2D collider = sector.GetComponent<BoxCollider2D>();
            Bounds bounds = collider.bounds;
            Vector3 center = (bounds.min + bounds.max) * .5f;
            Vector3 position = new Vector3(center.x, sector.transform.position.y + FX_OFFSET_Y);

            _effectManager.CreateSpellEffect(position, effectKind);
        }

        /// <summary>
        /// Clearing the timers stops replenish requests during a battle; any other state uploads
        /// the spells, and the reply rebuilds the timers.
        /// </summary>
        private bool handleBattleStateChanged(BattleStateChangeEvent e)
        {
            if (e.State == EBattleState.Started)
            {
                _timers.Clear();
            }
            else
            {
                saveSpellsPersistents();
            }
            return true;
        }
    }
}
