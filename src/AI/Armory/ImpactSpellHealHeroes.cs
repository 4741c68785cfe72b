/*
 * Heals one character once when the impact starts: the model's Value, shifted by an optional
 * random offset, is added to health and capped at the maximum, then a heal spell effect is spawned
 * on the target.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;

using UnityEngine;

namespace Assets.Scripts.AI.Armory
{
    public class ImpactSpellHealHeroes : ImpactSingleBase
    {
        public ImpactSpellHealHeroes(CharacterBehaviour target, ImpactModel model, TimeService timeService,
            EventService eventService, EffectsManager effectsManager)
            : base(target, model, timeService, eventService, effectsManager) {}

        protected override void start()
        {
            var targetModel = _target.Model;
            float offsetValue = 0f;
            if (_model.Offset > 0f)
            {
                // Offset is a fraction of Value; for example, Value 20 and Offset 0.25 give a
                // random shift between -5 and 5.
                var maxValue = _model.Value * _model.Offset;
                offsetValue = Random.Range(-maxValue, maxValue);
            }

            // Truncated and floored at 1, so even the largest negative shift still heals one
            // point.
            int healValue = Mathf.Max((int)(_model.Value + offsetValue), 1);

            targetModel.Health.Value = Mathf.Min(targetModel.Health.Value + healValue, targetModel.Health.MaxValue);

            _effectsManager.CreateSpellEffect(_target.gameObject, "HealHeroes");
        }
    }
}
