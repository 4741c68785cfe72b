/*
 * Runs a town character through randomly chosen scripted actions from its TownCharacterModel.
 * SetModel must be called first, since it builds the view, context and state machine. StartAction
 * then picks an action and feeds its steps one by one into the state machine as walk, ovation or
 * timed idle states. Each time a state reports completion, the StateFinished handler moves to the
 * next step. After the last step, another random action is chosen, until the model's Limit is
 * reached and the character stays idle. FixedUpdate drives the machine only while the time service
 * is active.
 */
using Zenject;
using Assets.Scripts.Models;
using UnityEngine;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Services;
using Assets.Scripts.Managers;
using Assets.Scripts.Utility;

namespace Assets.Scripts.AI.Town
{
    public class TownCharacterBehaviour : MonoBehaviour, ITownObjects, IModelHolder
    {
        private GameGrid _gameGrid;
        private TimeService _timeService;
        private CityManager _cityManager;

        private TownCharacterContext _context;
        private TownCharacterStateMachine _stateMachine;

        private TownCharacterModel _model;
        private TownCharacterAction _currentAction;
        private int _index;
        private int _actionsCount;

        [Inject]
        public void Inject(TimeService timeService, GameGrid gameGrid)
        {
            _timeService = timeService;
            _gameGrid = gameGrid;
        }

        public void Move(Vector3 position)
        {
            var path = _gameGrid.BuildPath(gameObject.transform.position, position);
            // If no path exists, the character keeps its current state and the request is only
            // logged.
            if (path == null)
            {
                LogUtil.Debug("Can't build path from {0} to {1}", gameObject.transform.position, position);
                return;
            }
            _stateMachine.SetState((int)EModelAnimations.Walk, path);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        public void Stop()
        {
            _stateMachine.SetState((int)EModelAnimations.Idle, null);
        }

        public void StartAction(CityManager cityManager)
        {
            _cityManager = cityManager;
            chooseAction();
        }

        private void chooseAction()
        {
            // Idle without a parameter has no timer, so once Limit actions are done the character
            // stays idle.
            if (_actionsCount >= _model.Limit)
            {
                _stateMachine.SetState((int)EModelAnimations.Idle, null);
                return;
            }

            // Random.Range with int arguments returns an int below Count, so rounding leaves it
            // unchanged.
            var actionIndex = Mathf.RoundToInt(Random.Range(0, _model.Actions.Count));
            _currentAction = _model.Actions[actionIndex];
            _index = 0;

            performActionStep();
        }

        public void SetModel(object model)
        {
            _model = model as TownCharacterModel;
            var view = new CharacterView(this.gameObject, _timeService, 0.4f);
            _context = new TownCharacterContext(view, _timeService);
            _stateMachine = new TownCharacterStateMachine(_context);
            _stateMachine.StateFinished += onStateFinished;
        }

        /// <summary>
        /// Called from inside a state's OnUpdate through ExitState; the state queued here takes
        /// effect on the next Update.
        /// </summary>
        private void onStateFinished(object sender, StateFinishedEventArgs stateFinishedEventArgs)
        {
            _index++;
            performActionStep();
        }

        public void FixedUpdate()
        {
            if (!_timeService.Active) return;

            _stateMachine.Update();
        }

        private void performActionStep()
        {
            // After the final step, the action counts as done and a new one is chosen.
            if (_index >= _currentAction.ActionSteps.Count)
            {
                _actionsCount++;
                chooseAction();
                return;
            }
            var actionStep = _currentAction.ActionSteps[_index];
            // A Point step walks to a named city position, and a Special step plays the ovation
            // animation Count times. Any other type idles until its animation time reaches Count.
            if (actionStep.Type == EActionType.Point)
            {
                var targetPos = _cityManager.GetPosition(actionStep.Target);
                _context.View.SetSpecial(actionStep.AnimationSetup);
                Move(targetPos);
            }
            else if (actionStep.Type == EActionType.Special)
            {
                var specialStruct = new TownSpecialStruct(actionStep.AnimationSetup, actionStep.Count);
                _context.View.SetSpecial(actionStep.AnimationSetup);
                _stateMachine.SetState((int)EModelAnimations.Ovation, specialStruct);
            }
            else
            {
                TownSpecialStruct specialStruct = new TownSpecialStruct(actionStep.AnimationSetup, actionStep.Count);
                _context.View.SetSpecial(actionStep.AnimationSetup);
                _stateMachine.SetState((int)EModelAnimations.Idle, specialStruct);
            }
        }
    }

    /// <summary>
    /// Data shared by the town character states: the view they animate and the time service that
    /// the move state passes to PathWalker.
    /// </summary>
    public class TownCharacterContext
    {
        public ICharacterView View;
        public TimeService TimeService;

        public int AnimationSetup;

        public TownCharacterContext(CharacterView characterView, TimeService timeService)
        {
            View = characterView;
            TimeService = timeService;
        }
    }
}
