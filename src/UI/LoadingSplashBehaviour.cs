/*
 * Shows a spinning splash while one or more loads are pending and counts them, so the splash hides
 * only when the last one finishes. A non-silent start shows it and blocks the backstack, and
 * finishing the last load turns game time back on. A failed load shows the caption, turns game
 * time off and calls the retry callback after ten real-time seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using Zenject;

namespace Assets.Scripts.UI
{
    public class LoadingSplashBehaviour : MonoBehaviour
    {
        private const float RETRY_DELAY = 10.0f;
        public Image Arrows;
        public Text Caption;

        private TimeService _timeService;
        private UiService _uiService;
        private int _loadings;
        private bool _silent;
        
        [Inject]
        public void Inject(TimeService timeService, UiService uiService)
        {
            _timeService = timeService;
            _uiService = uiService;
        }

        private void Update()
        {
            // Turns 70 degrees per second of unscaled time, so the spin does not depend on the
            // time scale.
            Arrows.transform.Rotate(Vector3.forward * 70 * Time.unscaledDeltaTime);
        }

        public void StartLoading(bool silent = false)
        {
            // Only the latest silent flag is kept; a silent loading that starts while the splash
            // is up (a visible loading or a retry blocked the backstack) does not count as silent,
            // so the finish still unblocks it.
            _silent = silent && !gameObject.activeSelf;
            if (!silent)
            {
                gameObject.SetActive(true);
                _uiService.BlockBackstack(true);
                Caption.enabled = false;
            }

            _loadings++;
        }

        public void FinishLoading()
        {
            _loadings--;
            if (_loadings == 0)
            {
                gameObject.SetActive(false);
                _timeService.Active = true;
                if (!_silent)
                {
                    _uiService.BlockBackstack(false);
                }
            }
        }

        public void RetryLoading(string error, Action retryCallback)
        {
            // The failed load leaves the count here, so if it was the only one the count stays at
            // zero until the retry callback starts another.
            _loadings--;
            gameObject.SetActive(true);
            _uiService.BlockBackstack(true);
            _timeService.Active = false;
            Caption.enabled = true;

            LogUtil.Warning("Failed loading: {0}\nRetrying in {1} seconds", error, RETRY_DELAY);
            StartCoroutine(retry(retryCallback));
        }

        private IEnumerator retry(Action retryCallback)
        {
            // WaitForSecondsRealtime makes the delay ignore the time scale.
            yield return new WaitForSecondsRealtime(RETRY_DELAY);
            retryCallback();
            yield return null;
        }
    }
}
