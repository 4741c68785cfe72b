/*
 * Fills an Image to show recharge progress. Play sets the starting fill and starts or resets a
 * GameTimerAdvanced. Update copies the timer's normalized value into fillAmount each frame while
 * the TimeService is active and the bar is not paused.
 */
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.Battle {
    public class ProgressbarRecharge : MonoBehaviour {
        [SerializeField]
        private Image _image;

        private TimeService _timeService;
        private GameTimerAdvanced _chargeTimer;
        private bool _active;

        [Inject]
        public void Inject(TimeService timeService) {
            _timeService = timeService;
        }

        public void Play(float time) {
            Play(0, time);
        }

        public void Play(float start, float time) {
            // A zero duration is ignored, which also keeps start / time from dividing by zero;
            // with start 2 and time 8 the bar begins at 0.25.
            if (time == 0) {
                return;
            }

            _active = true;

            _image.fillAmount = start / time;

            // The timer is built only once; later calls pass only start to Reset, so time then
            // sets just the initial fill.
            if (_chargeTimer == null)
                _chargeTimer = new GameTimerAdvanced(_timeService, start, time);
            else
                _chargeTimer.Reset(start);
        }

        public void Pause() {
            _active = false;
        }

        public void Continue() {
            _active = true;
        }

        private void Update() {
            if (_timeService.Active == false) {
                return;
            }

            if (_chargeTimer != null && _active) {
                // When the timer's Update returns true the fill drops to 0; otherwise it shows the
                // normalized timer.
                if (_chargeTimer.Update()) {
                    _image.fillAmount = 0;
                } else {
                    _image.fillAmount = _chargeTimer.GetNormalizeTimer();
                }
            }
        }
    }
}
