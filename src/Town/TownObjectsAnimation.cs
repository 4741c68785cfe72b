/*
 * Plays ambient animations on a town object. SetModel must supply a TownSimpleModel before
 * StartAction runs. StartAction either plays Idle once or, for models with an action, starts a
 * random 1–5 s timer. Update then plays Action each time the timer expires and draws a new random
 * delay. Destroy removes the whole GameObject.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Town
{
    public class TownObjectsAnimation : MonoBehaviour, ITownObjects, IModelHolder
    {
        private Animator _myAnimator;
        private TownSimpleModel _model;
        private GameTimer _timer;
        private TimeService _timeService;


        [Inject]
        public void Inject(TimeService timeService)
        {
            _timeService = timeService;
            _myAnimator = GetComponent<Animator>();
        }

        public void StartAction(CityManager cityManager)
        {
            if (_model.WithAction)
            {
                // Each object gets its own random delay between 1 and 5 seconds, so objects do not
                // play Action in step.
                _timer = new GameTimer(_timeService, Random.Range(1f, 5f));
            }
            else
            {
                _myAnimator.Play("Idle");
            }
        }

        /// <summary>
        ///     Set model of building.
        /// </summary>
        /// <param name="parameter">Model.</param>
        public void SetModel(object parameter)
        {
            // A parameter of any other type leaves _model null.
            _model = parameter as TownSimpleModel;
        }

        public void Update()
        {
            if (_timer != null && _timer.Update())
            {
                _myAnimator.Play("Action");
                // A new random delay is drawn after every Action, so the interval changes from one
                // cycle to the next.
                _timer = new GameTimer(_timeService, Random.Range(1f, 5f));
            }
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
