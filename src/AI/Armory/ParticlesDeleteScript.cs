using UnityEngine;

namespace Assets.Scripts.AI.Armory
{
    public class ParticlesDeleteScript : MonoBehaviour
    {
        private float _timer;

        /// <summary>
        /// Stops every particle system under this object so it emits no more, then destroys the
        /// object three seconds later.
        /// </summary>
        public void StartDestroy()
        {
            _timer = 3f;
            var particles = transform.GetComponentsInChildren<ParticleSystem>();


            var trails = transform.GetComponentsInChildren<TrailRenderer>();
            foreach (var particle in particles)
            {
                particle.Stop();
            }
            if (trails != null)
            {
                foreach (var trail in trails)
                {
                }
            }
        }

        /// <summary>
        /// Starts the same three-second countdown without stopping the particle systems.
        /// </summary>
        public void JustDestroy()
        {
            _timer = 3f;
        }

        private void Update()
        {
            // A timer of zero or less means the object is idle; it is destroyed once, on the frame
            // the countdown reaches zero.
            if (_timer > 0f)
            {
                _timer -= Time.deltaTime;
                if (_timer <= 0f)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
