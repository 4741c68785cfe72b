/*
 * Count-up timer: Update adds the time service's delta to _timer and reports true once it reaches
 * the target _time. Unlike GameTimer, the call that crosses the target already returns true. The
 * Reset overloads restart from zero or from a given elapsed value, optionally with a new target,
 * so one instance can be reused across cycles.
 */
using UnityEngine;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.Utility
{
    public class GameTimerAdvanced {
        #region Data

        private readonly ITimeService _timeService;

        private float _timer;
        private float _time;

        #endregion

        #region Methods

        public GameTimerAdvanced(ITimeService timeService, float timer, float time)
        {
            _timeService = timeService;
            _timer = timer;
            _time = time;
        }

        public GameTimerAdvanced(ITimeService timeService, float time)
        {
            _timeService = timeService;
            _timer = 0f;
            _time = time;
        }

        public bool Update()
        {
            _timer += _timeService.DeltaTime;

            if (_timer >= _time)
            {
                return true;
            }


            return false;
        }

        public bool IsFinished()
        {
            return _timer >= _time;
        }

        public void Reset()
        {
            _timer = 0;
        }

        public void Reset(float timer)
        {
            _timer = timer;
        }

        public void Reset(float timer, float time)
        {
            _timer = timer;
            _time = time;
        }

        public float GetTimer()
        {
            return _timer;
        }

        /// <summary>
        /// Elapsed fraction of the target, e.g. 1.5 of 3 gives 0.5; it is not clamped, so it
        /// exceeds 1 after the target passes.
        /// </summary>
        public float GetNormalizeTimer()
        {
            return _timer / _time;
        }

        #endregion
    }
}
