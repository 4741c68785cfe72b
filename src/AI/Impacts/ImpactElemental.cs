/*
 * Puts an elemental status on one character. start applies the element's side effect and a visual
 * effect timed to the duration. apply sends a damage event for the target. update merges a
 * repeated hit into the running impact, and finish undoes the side effect. Only Ice has a side
 * effect: it slows the target by a fraction of its constant speed.
 */
using Assets.Scripts.AI.Armory;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;

namespace Assets.Scripts.AI.Impacts
{
    public class ImpactElemental : ImpactSingleBase
    {
        /// <summary>
        /// The absolute amount taken off Speed, so that restoring it gives back exactly what was
        /// removed.
        /// </summary>
        private float _changedSpeed;
        private EffectRepeatScript _myEffect;

        public ImpactElemental(CharacterBehaviour target, ImpactModel model, TimeService timeService, EventService eventService,
            EffectsManager effectsManager) : base(target, model, timeService, eventService, effectsManager)
        {
        }

        protected override void start()
        {
            switch (_model.Element)
            {
                case ESpecialDamageType.Ice:
                    // For example, ConstantSpeed 4 and AdditionalValue 0.5 remove 2 from Speed.
                    _changedSpeed = _target.Model.ConstantSpeed * _model.AdditionalValue;
                    _target.Model.Speed -= _changedSpeed;
                    _target.SetSlow(_model.AdditionalValue);
                    break;
            }

            _myEffect = _effectsManager.CreateElementalEffect(_target, _model.Element);
            _myEffect.Init(_model.Duration);
        }

        protected override void apply()
        {
            _eventService.SendMessage(new CharacterDamageInflictedEvent(_target, _model));
        }

        protected override void update(ImpactModel model)
        {
            // A repeated hit restarts the timer with the new duration and adds its Value to the
            // accumulated one.
            _duration = new GameTimer(_timeService, model.Duration);
            _model.Value += model.Value;

            if (_model.AdditionalValue != model.AdditionalValue)
            {
                switch (_model.Element)
                {
                    case ESpecialDamageType.Ice:
                        // The old slow is given back before the new fraction is taken, so slows
                        // replace rather than stack. With speed 4, going from 0.5 to 0.3 leaves
                        // Speed reduced by 1.2, not 3.2.
                        _target.Model.Speed += _changedSpeed;
                        _changedSpeed = _target.Model.ConstantSpeed * model.AdditionalValue;
                        _target.Model.Speed -= _changedSpeed;
                        _target.SetSlow(model.AdditionalValue);
                        break;
                }

                _model.AdditionalValue = model.AdditionalValue;
            }

            _myEffect.UpdateEffect(model.Duration);
        }

        protected override void finish()
        {
            switch (_model.Element)
            {
                case ESpecialDamageType.Ice:
                    _target.Model.Speed += _changedSpeed;
                    _target.SetSlow(0f);
                    break;
            }

            _myEffect.HideAndDestroy();
        }

        public override void Delete()
        {
            _myEffect.Hide();
        }
    }
}
