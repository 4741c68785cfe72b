/*
 * Temporarily replaces an enemy's weapon cooldown with the model's Value. Start saves the original
 * cooldown, and Finish restores it. Both methods cast the model to EnemyModel.
 */
using Assets.Scripts.AI.Armory;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;

namespace Assets.Scripts.AI.Impacts
{
    public class ImpactAttackBoost : ImpactBase
    {
        #region Variables

        /// <summary>
        /// Holds a single saved cooldown, so a second Start overwrites the value saved by the
        /// first.
        /// </summary>
        private float originValue;

        #endregion

        public ImpactAttackBoost(ImpactManager manager, SquadController squad, ImpactModel model, TimeService timeService, EventService eventService)
            : base(manager, squad, model, timeService, eventService) {}

        protected override void Start(CharacterModel targetModel)
        {
            var enemy = targetModel as EnemyModel;
            originValue = enemy.Weapon.Cooldown;
            // Value is a cooldown here, not an increment: Value 0.5 makes the weapon fire every
            // 0.5 regardless of its old cooldown.
            enemy.Weapon.Cooldown = _model.Value;
        }

        protected override void Finish(CharacterModel model)
        {
            var enemy = model as EnemyModel;
            enemy.Weapon.Cooldown = originValue;
        }
    }
}
