/*
 * Shows a floating damage number that drifts up and to the left, fades between two colors chosen
 * by damage type, and removes itself after three seconds of game time. SetValue sets the text and
 * the color pair, and SetParent links the spawner that is told when this number goes away. All
 * motion and timing follow the injected TimeService, so the number freezes while that service is
 * inactive.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.AI.Armory
{
    public class DamageNumberBehaviour : MonoBehaviour
    {
        private TimeService _timeService;

        private const float LIFE_TIME = 3f;

        public Text Damage;

        public Color ColorNormalStart;

        public Color ColorNormalFinish;

        public Color ColorFireStart;

        public Color ColorFireFinish;

        public Color ColorIceStart;

        public Color ColorIceFinish;

        public Color ColorPoisonStart;

        public Color ColorPoisonFinish;

		public ESpecialDamageType DamageType;

        private GameTimer _timer;

        private Color _colorStart;

        private Color _colorFinish;

        /// <summary>
        /// The number moves (−8, 24, 0) units per unit of the time service's delta time.
        /// </summary>
        private Vector3 MOVE_SPEED = 8 * new Vector3(-1, 3, 0);

        private DamageNumberSpawn _parent;

        [Inject]
        public void Inject(TimeService timeService)
        {
            _timeService = timeService;
        }

        public void Start()
        {
            // The timer is created in Start, so SetValue and SetParent may be called before the
            // first frame.
            _timer = new GameTimer(_timeService, LIFE_TIME, false);
        }
        
        public void SetValue(int value, ESpecialDamageType damageType)
        {
            Damage.text = value.DamageToString();
			DamageType = damageType;
            // A damage type outside these four cases leaves the previous colors in place.
            switch (damageType)
            {
                case ESpecialDamageType.None:
                    _colorStart = ColorNormalStart;

                    _colorFinish = ColorNormalFinish;

                    break;

                case ESpecialDamageType.Fire:

                    _colorStart = ColorFireStart;

                    _colorFinish = ColorFireFinish;

                    break;

                case ESpecialDamageType.Ice:

                    _colorStart = ColorIceStart;

                    _colorFinish = ColorIceFinish;

                    break;

                case ESpecialDamageType.Poison:

                    _colorStart = ColorPoisonStart;

                    _colorFinish = ColorPoisonFinish;

                    break;
            }
        }

        public void SetParent(DamageNumberSpawn parent)
        {
            _parent = parent;
        }
        
        public void Update()
        {
            if (!_timeService.Active)
            {
                return;
            }

            // When the timer reports that it is done, the spawner is told first, then the object
            // is destroyed.
            if (_timer.Update())
            {
                if (_parent != null)
                {
                    _parent.Remove(this);
                }

                Destroy(gameObject);

                return;
            }

            gameObject.transform.position += _timeService.DeltaTime * MOVE_SPEED;

            // A ratio of 0 gives the finish color and a ratio of 1 the start color. For example, a
            // current time of 1.5 out of 3 gives the halfway blend.
            Damage.color = Color.Lerp(_colorFinish, _colorStart, _timer.GetCurrentTime() / LIFE_TIME);
        }
    }
}
