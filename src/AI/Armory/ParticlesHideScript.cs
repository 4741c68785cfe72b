/*
 * Returns a particle holder to its object pool after a delay. It can also hide a second pooled
 * child that sits beside a child named trailMarker. Hide only starts the countdown, Update does
 * the pooling when the countdown ends, and _hideSelf makes the holder start a one-second countdown
 * each time it is enabled.
 */
using Assets.Scripts.Factories;
using UnityEngine;

namespace Assets.Scripts.AI.Armory
{
    public class ParticlesHideScript : MonoBehaviour
    {
        private float _timer;

        /// <summary>
        /// When set, each enabling of this object starts a one-second countdown.
        /// </summary>
        [SerializeField]
        private bool _hideSelf;

        public void Hide(float time)
        {
            _timer = time;
        }

        private void OnEnable()
        {
            if (_hideSelf)
            {
                Hide(1f);
            }
        }

        private void Update()
        {
            // Only objects with a PoolObject are handled. On those without one, the countdown runs
            // out and nothing more happens.
            if (_timer > 0f)
            {
                _timer -= Time.deltaTime;
                if (_timer <= 0f)
                {
                    var poolObject = gameObject.GetComponent<PoolObject>();
                    if (poolObject != null)
                    {
                        var marker = transform.Find("trailMarker");
                        // The marker must be among at least two children. The other one of the
                        // first two children is then hidden as well, if it is pooled.
                        if(marker != null && transform.childCount >= 2)
                        {
                            var child = transform.GetChild(0).name == "trailMarker" ? transform.GetChild(1) : transform.GetChild(0);
                            if (child != null)
                            {
                                var childPoolObject = child.GetComponent<PoolObject>();
                                if (childPoolObject != null) childPoolObject.Hide();
                            }
                        }
                        // The timer is reset before hiding, so a reused holder stays idle until
                        // Hide or OnEnable starts it again.
                        _timer = 0f;
                        poolObject.Hide();
                    }
                }
            }
        }
    }
}
