/*
 * Turns battle events into damage, deaths, tower health, shot visuals and an end-of-battle report,
 * with every handler subscribed through a SubscriptionHolder in the constructor. Characters must
 * be passed to RegisterCharacter before their damage counts, because the damage handler ignores
 * any model not in the registry. That registry is shared by damage handling, HasMovingEnemies and
 * persistDefenders, and it is emptied when the battle leaves the Started state and on Dispose.
 * Power and count of dead enemies build up over the battle, go out in UiEndBattleEvent and are
 * then reset. Shots take a bullet and its effect from two pools, plus an optional trail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Controllers;
using Assets.Scripts.Factories;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class BattleManager : IDisposable
    {
        /// <summary>
        /// Keyed by model so that damage events, which carry the model, can find the scene
        /// behaviour to animate, kill or target with impacts.
        /// </summary>
        private Dictionary<CharacterModel, CharacterBehaviour> _characters = new Dictionary<CharacterModel, CharacterBehaviour>();

        /// <summary>
        /// Each armor point removes this share of weapon damage, and nothing caps it above, so
        /// enough armor drives the raw amount below zero.
        /// </summary>
        private const float ARMOR_PER_LEVEL = 0.3f;
        private readonly SubscriptionHolder _subscriptions;
        private EventService _eventService;
        private readonly PoolFactory _bulletsPool;
        private readonly PoolFactory _effectsPool;
        private ImpactManager _impactManager;
        private GameModelService _gameModelService;
        private DefendersManager _defendersManager;
        private TutorialService _tutorialService;
        private SoundManager _soundManager;
        private IBackendClient _backendClient;
        private WavesControllerBehaviour _waveController;
        /// <summary>
        /// Both counters cover one battle and are zeroed only in handleBattleStateChanged once the
        /// battle ends.
        /// </summary>
        private int _deadUnitsPowerAmount;
        private int _deadUnitsCounter;

        public BattleManager(EventService eventService,
                             BulletFactory bulletFactory,
                             ImpactManager impactManager,
                             GameModelService gameModelService,
                             DefendersManager defendersManager,
                             IBackendClient backendClient,
                             ObjectFactory objectFactory,
                             WavesControllerBehaviour waveController,
                             TutorialService tutorialService,
                             SoundManager soundManager)
        {
            _eventService = eventService;
            // Bullets and their effects or trails come from separate pools built on different
            // factories.
            _bulletsPool = new PoolFactory(bulletFactory, eventService);
            _effectsPool = new PoolFactory(objectFactory, eventService);
            _impactManager = impactManager;
            _gameModelService = gameModelService;
            _defendersManager = defendersManager;
            _backendClient = backendClient;
            _waveController = waveController;
            _tutorialService = tutorialService;
            _soundManager = soundManager;

            // Handlers are attached here, so events reach this manager as soon as it exists;
            // Dispose releases them through the same holder.
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<CharacterDamageInflictedEvent>(handleCharacterDamageInflicted);
            _subscriptions.Subscribe<ShotEvent>(handleShotEvent);
            _subscriptions.Subscribe<TowerTakesDamageEvent>(handleTowerDamaged);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChanged);
        }

        public void RegisterCharacter(CharacterBehaviour character)
        {
            // A second registration of the same model is ignored and the first behaviour is kept.
            if (!_characters.ContainsKey(character.Model))
            {
                _characters.Add(character.Model, character);
            }
        }

        /// <summary>
        /// Changes the given weapon in place, so applying it twice to one weapon compounds the
        /// bonuses.
        /// </summary>
        public void ApplySkillsOnWeapon(CharacterModel character, WeaponModel weapon)
        {
            applySkillsOnWeapon(character, weapon);
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            _characters.Clear();
        }

        public bool HasMovingEnemies()
        {
            // Only registered characters whose model is an EnemyModel count, and the answer is
            // true as soon as one of them reports moving.
            return _characters.Where(c => c.Value.Model as EnemyModel != null).Where(c => c.Value.IsMoving()).Any();
        }

        private bool handleCharacterDamageInflicted(CharacterDamageInflictedEvent e)
        {
            CharacterModel character = e.Character.Model;

            // Covers characters never registered and any damage that arrives after the registry
            // was cleared at battle end: no health change and no events.
            if (!_characters.ContainsKey(character))
            {
                return true;
            }

            float amount = 0;
            ESpecialDamageType damageType;

            // A weapon hit is reduced by armor; otherwise the hit comes from an impact and is
            // scaled by elemental resistance.
            if (e.WeaponModel != null)
            {
                int armor = character.Resistance.Weapon;

                // On a successful roll penetration lowers armor for this hit only, and armor never
                // goes below 0.
                if (UnityEngine.Random.value < e.WeaponModel.ArmorPenetrationChance)
                {
                    armor = Math.Max(armor - e.WeaponModel.ArmorPenetration, 0);
                }

                // Example: Damage 20 with armor 2 gives 20 - 20*2*0.3 = 8; armor 4 gives -4, which
                // the clamp below turns into 0.
                amount = e.WeaponModel.Damage - e.WeaponModel.Damage * armor * ARMOR_PER_LEVEL;
                damageType = ESpecialDamageType.None;
            }
            else
            {
                // Impact damage only touches enemies; any other character hit by an impact takes
                // nothing and produces no events.
                if (!(character is EnemyModel enemy))
                {
                    return true;
                }

                // The multiplier stays 1 when vulnerability is ignored or the element is not Fire,
                // Poison or Ice. Example: Value 10 with a Fire resistance of 1.5 gives 15.
                float vulnerability = 1;
                damageType = e.ImpactModel.Element;
                if (!e.ImpactModel.IgnoreVulnerability)
                {
                    switch (damageType)
                    {
                        case ESpecialDamageType.Fire:
                        {
                            vulnerability = enemy.Resistance.Fire;
                            break;
                        }
                        case ESpecialDamageType.Poison:
                        {
                            vulnerability = enemy.Resistance.Poison;
                            break;
                        }
                        case ESpecialDamageType.Ice:
                        {
                            vulnerability = enemy.Resistance.Ice;
                            break;
                        }
                    }
                }

                amount = e.ImpactModel.Value * vulnerability;
            }

            // Mathf.RoundToInt rounds halves to even (12.5 becomes 12), and any negative amount
            // ends up as 0.
            int finalValue = Mathf.Max(0, Mathf.RoundToInt(amount));

            // While the tutorial forbids it, defenders take 0 damage, though the damage event is
            // still sent with that 0.
            if (!_tutorialService.CanDamageOnDefenders() && character as DefenderModel != null)
            {
                finalValue = 0;
            }

            // A Ram in the tutorial always shows exactly 1 damage, whatever the weapon or impact
            // dealt.
            if (_tutorialService.Showing && 
                character as EnemyModel != null && 
                (character as EnemyModel).Kind == "Ram")
            {
                finalValue = 1;
            }

            // Sent before health changes and even for 0 damage, so the number shown can differ
            // from the health actually lost when checkTutorialOneShot adjusts health next.
            _eventService.SendMessage<CharacterTakesDamageEvent>(new CharacterTakesDamageEvent(e.Character, finalValue, damageType));

            character.Health.Value = Math.Max(0, character.Health.Value - finalValue);
            // Runs after the normal subtraction so the tutorial rule has the final say on health.
            checkTutorialOneShot(character);

            // Defenders that reach 0 also get a death event and sound, but they add nothing to the
            // counters.
            if (character.Health.Value == 0)
            {
                if (character as EnemyModel != null)
                {
                    // Power and count are only tracked for enemies. They are counted before the
                    // death is sent, because the last death ends the battle, which reports and
                    // resets them.
                    _deadUnitsPowerAmount += (character as EnemyModel).Power;
                    _deadUnitsCounter++;
                }
                _eventService.SendMessage<CharacterDeadEvent>(new CharacterDeadEvent(_characters[character].gameObject));
                _soundManager.SoundPlayByType("Random_Hurt");
            }
            else
            {
                // Secondary impacts only come from weapon hits on survivors; the roll passes when
                // a random value in [0,1) is below ApplyChance.
                if (e.WeaponModel != null)
                {
                    ImpactModel impact = e.WeaponModel.Impact;
                    CharacterBehaviour target = _characters[character];

                    if (impact != null && UnityEngine.Random.value < impact.ApplyChance)
                    {
                        if (impact.Type == EImpactType.ElementalDamage)
                        {
                            _impactManager.ElementalCast(impact, target);
                        }
                        else
                        {
                            _impactManager.SingleCast(impact, target);
                        }
                    }
                }

                // A hit of 0 triggers no damage animation.
                if (finalValue > 0)
                {
                    _eventService.SendMessage<CharacterDamageAnimationEvent>(new CharacterDamageAnimationEvent(_characters[character]));
                }
            }

            return true;
        }

        private bool handleTowerDamaged(TowerTakesDamageEvent e)
        {
            _soundManager.SoundPlayByType(e.Model.AttackSoundKind);
            PlayerPropertiesModel playerProps = _gameModelService.PlayerModel.Properties;

            // A positive TowerDamage replaces the attacker's normal Damage when it hits the tower.
            int damage = e.Model.TowerDamage > 0 ? e.Model.TowerDamage : e.Model.Damage;

            playerProps.Health.Value = Math.Max(0, playerProps.Health.Value - damage);
            // During the tutorial tower health cannot fall below 60 percent of maximum. Example:
            // max 100, health 70, hit 30 gives 40, which is raised back to 60.
            if (_tutorialService.Showing && 
                playerProps.Health.Value < playerProps.Health.MaxValue * 60 / 100)
            {
                playerProps.Health.Value = playerProps.Health.MaxValue * 60 / 100;
            }

            // The destroy event goes out before the health update, and the health update is sent
            // on every hit, even when the value did not change.
            if (playerProps.Health.Value == 0)
            {
                _eventService.SendMessage<TowerDestroyEvent>(new TowerDestroyEvent());
            }

            _eventService.SendMessage<TowerHealthChangedEvent>(new TowerHealthChangedEvent(playerProps.Health.Value, playerProps.Health.MaxValue));
            return true;
        }

        private bool handleShotEvent(ShotEvent e)
        {
            _soundManager.SoundPlayByType(e.Weapon.AttackSoundKind);
            FactoryDescriptionBuilder builder = FactoryDescriptionBuilder.Object(EFactoryType.Bullet)
                .Kind(e.Weapon.BulletKind)
                .Attacker(e.Character)
                .Target(e.Target)
                .Model(e.Weapon);
            FactoryDescription desc = builder.Build();
            // The effect is placed at the bullet's position and parented to it; its pool kind and
            // prefab path are both built from the bullet kind.
            GameObject bullet = _bulletsPool.Create(desc);
            string effectKind = "effects-" + desc.Kind;
            FactoryDescriptionBuilder builderEffect = FactoryDescriptionBuilder.Object(EFactoryType.Bullet)
                .Kind(effectKind)
                .PositionStyle(EPositionSettings.OverrideWorldPosition)
                .AtPosition(bullet.transform.position)
                .Prefab("Effects/" + effectKind)
                .Parent(bullet);
            GameObject effect = _effectsPool.Create(builderEffect.Build());
            // The description holds the weapon passed to Model, so this cast recovers e.Weapon.
            WeaponModel weaponModel = desc.Model as WeaponModel;

            // Example: bullet kind "arrow" with Fire loads "ElementalTrace/trail_arrow_Fire".
            // There is no trail if the effect prefab has no child named "trailMarker".
            if (weaponModel.Impact != null && weaponModel.Impact.Element != ESpecialDamageType.None)
            {
                Transform trailMarker = effect.transform.Find("trailMarker");

                if (trailMarker != null)
                {
                    string kindElementalTrace = "trail_" + weaponModel.BulletKind + "_" + weaponModel.Impact.Element;
                    FactoryDescriptionBuilder builderTrace = FactoryDescriptionBuilder.Object(EFactoryType.FX)
                        .Kind(kindElementalTrace)
                        .PositionStyle(EPositionSettings.OverrideWorldPosition)
                        .AtPosition(trailMarker.position)
                        .Prefab("ElementalTrace/" + kindElementalTrace)
                        .Parent(effect);
                    _effectsPool.Create(builderTrace.Build());
                }
            }
            else if (e.Character.IsDefender())
            {
                Transform trailMarker = effect.transform.Find("trailMarker");

                if (trailMarker != null)
                {
                    string kindElementalTrace = "trail_" + weaponModel.BulletKind + "_" + "None";
                    FactoryDescriptionBuilder builderTrace = FactoryDescriptionBuilder.Object(EFactoryType.FX)
                        .Kind(kindElementalTrace)
                        .PositionStyle(EPositionSettings.OverrideWorldPosition)
                        .AtPosition(trailMarker.position)
                        .Prefab("ElementalTrace/" + kindElementalTrace)
                        .Parent(effect);
                    _effectsPool.Create(builderTrace.Build());
                }
            }

            return true;
        }

        private bool handleBattleStateChanged(BattleStateChangeEvent e)
        {
            // Any state but Started ends the battle: Won, Lose or Leave.
            if (EBattleState.Started != e.State)
            {
                // Defenders have to be persisted while the registry still holds them, because it
                // is cleared at the end of this block.
                persistDefenders();
                int wounded = _defendersManager.CleanWounded();
                _defendersManager.SaveDefendersPersistents();
                // The UI event below is sent whatever this save does; a save error is only logged.
                _backendClient.SaveAssignments(_gameModelService.PlayerModel, (
                        error => {
                            if (error != null) { Debug.LogError(error); }
                        }
                    ));
                bool won = e.State == EBattleState.Won;

                // Leaving the battle reports zero power, but the kill count is still reported.
                if (e.State == EBattleState.Leave)
                {
                    _deadUnitsPowerAmount = 0;
                }

                _eventService.SendMessage<UiEndBattleEvent>(new UiEndBattleEvent(won, _waveController.GetCurrentMissionId(), _deadUnitsPowerAmount, wounded, _waveController.GetKilledWavesCount(), _deadUnitsCounter, _waveController.GetCurrentMissionLevel()));
                _deadUnitsPowerAmount = 0;
                _deadUnitsCounter = 0;
                // After this, damage events for this battle's characters are ignored until they
                // are registered again.
                _characters.Clear();
            }

            return true;
        }

        private void persistDefenders()
        {
            foreach (CharacterModel model in _characters.Keys)
            {
                if (model as DefenderModel != null)
                {
                    _defendersManager.PersistDefender(model as DefenderModel);
                }
            }
        }

        private void applySkillsOnWeapon(CharacterModel character, WeaponModel weapon)
        {
            // The cast has no null check, so callers must pass a DefenderModel; any other model
            // fails on defender.Skills.
            DefenderModel defender = character as DefenderModel;

            foreach (SkillModel skillBase in defender.Skills)
            {
                if (skillBase is DamageSkillModel)
                {
                    DamageSkillModel skill = skillBase as DamageSkillModel;

                    if (skill.Floor == weapon.ZoneType)
                    {
                        // Example: Damage 10 with AddDamagePercent 0.25 gives RoundToInt(12.5) =
                        // 12. Several matching damage skills multiply one after another.
                        weapon.Damage = Mathf.RoundToInt(weapon.Damage * (1.0f + skill.AddDamagePercent));
                    }
                }
                else if (skillBase is StunSkillModel && weapon.Impact != null && weapon.Impact.Type == EImpactType.Stun)
                {
                    StunSkillModel skill = skillBase as StunSkillModel;

                    // Stun bonuses add up with no upper cap, unlike armor penetration chance
                    // below.
                    weapon.Impact.ApplyChance += skill.AddChancePercent;
                }
                else if (skillBase is ArmorPenetrationSkillModel)
                {
                    ArmorPenetrationSkillModel skill = skillBase as ArmorPenetrationSkillModel;

                    // Chance is capped at 1, so extra penetration skills give nothing once the
                    // chance is already certain.
                    weapon.ArmorPenetrationChance = Mathf.Min(weapon.ArmorPenetrationChance + skill.PenetrationPercent, 1);
                }
            }
        }

        /// <summary>
        /// In the tutorial any hit on a non-Ram enemy kills it. A Ram is capped at 10 health, or
        /// loses one more point (down to 0) if already at 10 or below.
        /// </summary>
        private void checkTutorialOneShot(CharacterModel character)
        {
            EnemyModel enemy = character as EnemyModel;
            if (_tutorialService.Showing && enemy != null)
            {
                if (enemy.Kind == "Ram")
                {
                    // Example: a Ram left at 25 after the hit drops to 10; one left at 7 drops to
                    // 6.
                    character.Health.Value = character.Health.Value > 10 ? 10 : Math.Max(0, character.Health.Value - 1);
                }
                else
                {
                    character.Health.Value = 0;
                }
            }
        }
    }
}
