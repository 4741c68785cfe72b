/*
 * Drives a timed effect on a single character, using the same start, apply and finish pattern as
 * the squad version through lowercase protected virtual hooks. The constructor deep-clones the
 * model so a subclass can change its own copy without touching the caller's. It then creates both
 * timers unconditionally and calls start(). Update, called each tick, runs finish() when Duration
 * elapses and apply() every ApplyTime.
 */
using Zenject;
using UnityEngine;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Services;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Utility;

namespace Assets.Scripts.AI.Armory
{
    public class ImpactSingleBase : IImpact
    {
        protected ImpactModel _model;

        protected TimeService _timeService;
        protected EventService _eventService;
        protected CharacterBehaviour _target;
        protected EffectsManager _effectsManager;

        private bool _isFinished;

        protected GameTimer _duration;
        private GameTimer _applyTimer;

        public ImpactSingleBase(CharacterBehaviour target, ImpactModel model, TimeService timeService, EventService eventService, EffectsManager effectsManager)
        {
            _model = CloneUtil.DeepClone(model);
            _target = target;
            _timeService = timeService;
            _eventService = eventService;
            _effectsManager = effectsManager;
            _duration = new GameTimer(_timeService, model.Duration);
            _applyTimer = new GameTimer(_timeService, model.ApplyTime);
            // Because start() is virtual, a subclass override runs before the subclass constructor
            // body has executed, so it can rely only on the fields set above.
            start();
        }

        public ImpactModel GetModel()
        {
            return _model;
        }

        public void Update()
        {            
            if (_duration != null && true == _duration.Update())
            {
                finish();
                _isFinished = true;
            }

            if (_applyTimer != null && true == _applyTimer.Update())
            {
                apply();
                // The next interval is read from the cloned model, so a subclass that changes
                // _model.ApplyTime alters the interval from the next cycle on.
                _applyTimer = new GameTimer(_timeService, _model.ApplyTime);
            }
        }

        virtual protected void start()
        {
            
        }

        virtual protected void apply()
        {

        }

        virtual protected void finish()
        {

        }

        virtual protected void update(ImpactModel model)
        {

        }

        virtual public void Delete()
        {

        }

        public bool CheckTarget(object target)
        {
            var targetController = target as CharacterBehaviour;
            if (_target == targetController)
            {
                return true;
            }

            return false;
        }

        public void UpdateImpact(ImpactModel model)
        {
            // Forwards a replacement model to the update hook; the base implementation ignores it.
            update(model);
        }

        public bool IsFinished()
        {
            return _isFinished;
        }

        public void Finish()
        {
            finish();
        }
    }
}
