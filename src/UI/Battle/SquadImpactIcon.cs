/*
 * An icon that blinks through an Animator trigger. When hidden, it fades its first child's sprite
 * to transparent over 0.2 seconds and then destroys itself, and the fade advances only while the
 * TimeService is active.
 */
using System.Collections;
using Assets.Scripts.Services;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.UI.Battle {
    public class SquadImpactIcon : MonoBehaviour {
        private TimeService _timeService;

        [Inject]
        public void Inject(TimeService timeService) {
            _timeService = timeService;
        }

        public void Blink() {
            Animator animator = gameObject.GetComponent<Animator>();

            if (animator != null) {
                animator.SetTrigger("Blink");
            }
        }

        public void Hide() {
            Animator animator = gameObject.GetComponent<Animator>();

            if (animator != null) {
                animator.enabled = false;
            }

            StartCoroutine(HiddingIcon());
        }

        private IEnumerator HiddingIcon() {
            // Needs a first child with a SpriteRenderer.
            var sprite = transform.GetChild(0).GetComponent<SpriteRenderer>();
            float timer = 0f;
            float time = 0.2f;

            int exit = 0;
            float defaultAlpha = sprite.color.a;
            // The exit counter ends the loop after 99 frames even if time stays inactive. Alpha
            // scales from its starting value: with a start of 0.8 and a timer of 0.1, normTimer is
            // 0.5 and alpha is 0.4.
            while (timer < time && ++exit < 100) {
                if (_timeService.Active) {
                    timer += Time.deltaTime;
                    float normTimer = Mathf.Min(timer / time, 1.0f);
                    Color colorTemp = sprite.color;
                    colorTemp.a = (1 - normTimer) * defaultAlpha;
                    sprite.color = colorTemp;
                }

                yield return null;
            }

            Destroy(gameObject);
        }
    }
}
