/*
 * Drives a timed effect on every character of a squad. The constructor sets up the timers and
 * starts the effect at once, and the owner must then call Update each tick so the timers can fire.
 * Each stage sends an ImpactStateChangeEvent for the squad, then calls the matching protected hook
 * (Start, Apply or Finish) once per slave character model, so subclasses only override those
 * hooks. Start runs once, Apply runs every ApplyTime, a PrepareToFinish event is sent shortly
 * before the end, and Finish runs when Duration runs out.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Services;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Utility;
using UnityEngine;
using Assets.Scripts.Services.Events;

namespace Assets.Scripts.AI.Armory
{
    public class ImpactBase : IImpact
    {
        protected ImpactModel _model;
        protected SquadController _target;
        private bool _isFinished;
        private TimeService _timeService;
        private GameTimer _duration;
        private GameTimer _applyTimer;
        private GameTimer _blinkTimer;

        private ImpactManager _manager;

        EventService _eventService;

        public ImpactBase()
        {

        }

        public ImpactBase(ImpactManager manager, SquadController squad, ImpactModel model, TimeService timeService, EventService eventService)
        {
            _manager = manager;
            _target = squad;
            _model = model;
            _timeService = timeService;
            _eventService = eventService;

            // A negative Duration creates no timers at all, so Update does nothing and the impact
            // never finishes by itself.
            if (_model.Duration >= 0)
            {
                _duration = new GameTimer(_timeService, model.Duration);
                // The warning fires 3 seconds before the end, but never earlier than 1 second in:
                // Duration 10 gives 7, and Duration 2 gives max(-1, 1) = 1.
                _blinkTimer = new GameTimer(_timeService, Mathf.Max(model.Duration - 3.0f, 1.0f));
                if (model.ApplyTime > 0.0f)
                {
                    _applyTimer = new GameTimer(_timeService, model.ApplyTime);
                }
            }
            
            // Runs only after the timers exist; if the squad is null, the impact removes itself
            // from the manager instead of starting.
            startAll();
        }

        public ImpactModel GetModel()
        {
            return _model;
        }

        public void Update()
        {
            if (_duration != null && true == _duration.Update())
            {
                finishAll();
                _isFinished = true;
            }

            // This check still runs on the tick the duration ends, so Apply can follow Finish on
            // that tick. A fresh timer is created after each firing to schedule the next
            // application.
            if (_applyTimer != null && true == _applyTimer.Update())
            {
                applyAll();
                _applyTimer = new GameTimer(_timeService, _model.ApplyTime);
            }

            if (_blinkTimer != null)
            {
                if (_blinkTimer.Update() == true)
                {
                    // Cleared so the PrepareToFinish event is sent only once.
                    _blinkTimer = null;
                    _eventService.SendMessage(new ImpactStateChangeEvent(EImpactState.PrepareToFinish, _target, _model));
                }
            }
        }

        public bool CheckTarget(object target)
        {
            var squadController = target as SquadController;
            if (_target == squadController)
            {
                return true;
            }

            return false;
        }

        public void Delete()
        {

        }

        public void UpdateImpact(ImpactModel model)
        {

        }

        public bool IsFinished()
        {
            return _isFinished;
        }

        /// <summary>
        /// Runs the finish stage on demand; unlike the duration path, it does not set the finished
        /// flag.
        /// </summary>
        public void Finish()
        {
            finishAll();
        }

        void startAll()
        {
            if (_target == null)
            {
                _manager.RemoveImpact(this);
                return;
            }

            _eventService.SendMessage(new ImpactStateChangeEvent(EImpactState.Start, _target, _model));

            foreach (var character in _target.GetSlaves())
            {
                Start(character.Model);
            }
        }

        void applyAll()
        {
            foreach (var character in _target.GetSlaves())
            {
                Apply(character.Model);
            }
        }

        void finishAll()
        {
            _eventService.SendMessage(new ImpactStateChangeEvent(EImpactState.Finish, _target, _model));

            foreach (var character in _target.GetSlaves())
            {
                Finish(character.Model);
            }
        }

        virtual protected void Start(CharacterModel targetModel)
        {

        }

        virtual protected void Apply(CharacterModel targetModel)
        {

        }

        virtual protected void Finish(CharacterModel targetModel)
        {

        }
    }
}
