/*
 * Countdown whose Update subtracts the time service's delta, or Unity's unscaled delta when direct
 * is set, and reports true once the remaining time is zero or below.
 */
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public class GameTimer 
    {
        #region Data

        private readonly ITimeService _timeService;

        private float _time;
        private bool _direct;

        #endregion

        #region Methods

        public GameTimer(ITimeService timeService, float time, bool direct = false)
        {
            _timeService = timeService;
            _time = time;
            _direct = direct;
        }

        public bool Update()
        {
            // The call that crosses zero still returns false and the next call returns true; the
            // remaining time can end negative.
            if (_time > 0)
            {
                _time -= _direct ? Time.unscaledDeltaTime : _timeService.DeltaTime;

                return false;
            }
            else
            {
                return true;
            }
        }

        public float GetCurrentTime()
        {
            return _time;
        }

        #endregion
    }
}
