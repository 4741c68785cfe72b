/*
 * Heals an enemy by the model's Value each time the impact applies. Value is truncated to an
 * integer, and the result is capped at the enemy's maximum health.
 */
using Assets.Scripts.AI.Armory;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;

using UnityEngine;

namespace Assets.Scripts.AI.Impacts
{
    public class ImpactHeal : ImpactBase
    {
        #region Variables

        private float value;

        #endregion

        public ImpactHeal(ImpactManager manager, SquadController squad, ImpactModel model, TimeService timeService,
            EventService eventService) : base(manager, squad, model, timeService, eventService) {}

        protected override void Apply(CharacterModel targetModel)
        {
            var enemy = targetModel as EnemyModel;
            // For example, health 90 of 100 with Value 15.7 becomes 100.
            enemy.Health.Value = Mathf.Min(enemy.Health.Value + (int)_model.Value, enemy.Health.MaxValue);
        }
    }
}
