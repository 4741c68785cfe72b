/*
 * Plays its sprite array once, frame by frame, then returns the object to its pool or destroys it
 * if it has no PoolObject. Each frame is shown for 0.1 seconds divided by Speed, and enabling the
 * object restarts the animation at the first frame.
 */
using Assets.Scripts.Factories;
using UnityEngine;

namespace Assets.Scripts.AI.Armory
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class EffectScript : MonoBehaviour
    {
        public Sprite[] Sprites;

        private int _currentIndex;

        private float _currentTime;

        private SpriteRenderer _spriteRenderer;

        public float Speed = 1f;

        /// <summary>
        /// Base seconds per frame. Speed 2 makes the countdown run twice as fast, so each frame
        /// lasts 0.05 seconds.
        /// </summary>
        private float _delay = 0.1f;

        public void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void OnEnable()
        {
            // This resets only the frame index, so a reused pooled effect starts again from its
            // first sprite.
            _currentIndex = 0;
        }

        public void Update()
        {
            // The countdown starts at zero, so the first sprite appears on the first Update.
            if (_currentTime <= 0f)
            {
                if (_currentIndex >= Sprites.Length)
                {
                    var poolObject = gameObject.GetComponent<PoolObject>();
                    if (poolObject != null)
                    {
                        poolObject.Hide();
                    }
                    else
                    {
                        Destroy(gameObject);
                    }
                    return;
                }
                _spriteRenderer.sprite = Sprites[_currentIndex];
                _currentIndex++;
                _currentTime = _delay;
            }
            else
            {
                _currentTime -= Time.deltaTime*Speed;
            }
        }
    }
}
