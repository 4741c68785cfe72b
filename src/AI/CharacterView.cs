using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Models;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Services;
using UnityEngine;

namespace Assets.Scripts.AI
{
    /// <summary>
    /// The view of a character, a tower weapon or a town resident over its GameObject: the
    /// transform, the SpriteRenderer (flipX set means facing left), the BoxCollider2D, the Animator,
    /// and for weapon-floor defenders the child "Box" with its own Animator and SpriteRenderer.
    /// </summary>
    public class CharacterView : ICharacterView
    {
        private const string BOX = "Box";
        private const string BULLET_MARKER = "BulletMarker";

        /// <summary>
        /// Animator state names by the animation ints PlayAnimation gets (AnimationStates and
        /// EAnimationType).
        /// </summary>
        private static readonly Dictionary<int, string> _animationNames = new Dictionary<int, string>
        {
            { AnimationStates.IDLE, AnimationName.IDLE },
            { AnimationStates.WALK, AnimationName.WALK },
            { AnimationStates.ATTACK, AnimationName.ATTACK },
            { AnimationStates.DEAD, AnimationName.DEAD },
            { AnimationStates.DAMAGE, AnimationName.DAMAGE },
            { AnimationStates.HIDE, AnimationName.HIDE },
            { AnimationStates.SHOW, AnimationName.SHOW },
            { AnimationStates.READY, AnimationName.READY },
            { AnimationStates.SPECIAL, AnimationName.SPECIAL },
            { AnimationStates.SPECIAL_SKILL, AnimationName.SPECIAL_SKILL },
        };

        private readonly GameObject _gameObject;
        private readonly TimeService _timeService;
        private readonly CharacterBehaviour _character;
        private readonly float _speed;
        private readonly Animator _animator;
        private readonly SpriteRenderer _spriteRenderer;
        private readonly BoxCollider2D _collider;

        private Animator _boxAnimator;
        private SpriteRenderer _boxRenderer;
        private int? _specialSetup;
        private bool _changeTargetByAttacks;

        /// <summary>
        /// Walks at the Speed of the CharacterBehaviour's model, read at every step so slows take
        /// effect at once.
        /// </summary>
        public CharacterView(GameObject gameObject, TimeService timeService) : this(gameObject, timeService, 0)
        {
            _character = gameObject.GetComponent<CharacterBehaviour>();
        }

        /// <summary>
        /// Walks at the given speed, for objects without a CharacterBehaviour (town residents).
        /// </summary>
        public CharacterView(GameObject gameObject, TimeService timeService, float speed)
        {
            _gameObject = gameObject;
            _timeService = timeService;
            _speed = speed;
            _animator = gameObject.GetComponent<Animator>();
            _spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            _collider = gameObject.GetComponent<BoxCollider2D>();
        }

        public Vector3 Position
        {
            get { return _gameObject.transform.position; }
        }

        public Bounds Bounds
        {
            get { return _collider.bounds; }
        }

        public EDirection Direction
        {
            get { return _spriteRenderer.flipX ? EDirection.Left : EDirection.Right; }
            set { _spriteRenderer.flipX = value == EDirection.Left; }
        }

        public float AnimationTime
        {
            get { return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime; }
        }

        public float BoxAnimationTime
        {
            get { return _boxAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime; }
        }

        /// <summary>
        /// Moves along x toward the given x, at most speed grid cells per second of game time, and
        /// stops on it; the character turns to face the way it walks.
        /// </summary>
        public void StepToWaypoint(float x)
        {
            var position = _gameObject.transform.position;
            var step = (_character != null ? _character.Model.Speed : _speed) * GridDimensions.X_SIZE * _timeService.DeltaTime;
            if (x < position.x)
            {
                Direction = EDirection.Left;
                position.x = Mathf.Max(position.x - step, x);
            }
            else
            {
                Direction = EDirection.Right;
                position.x = Mathf.Min(position.x + step, x);
            }
            _gameObject.transform.position = position;
        }

        /// <summary>
        /// Puts the character on the ground of the waypoint's cell, in the middle of it.
        /// </summary>
        public void TeleportToWaypoint(Waypoint destinationWaypoint)
        {
            var cell = GridHelper.ToWorld(destinationWaypoint.Coordinates);
            _gameObject.transform.position = new Vector3(cell.x + GridDimensions.X_SIZE / 2, cell.y, _gameObject.transform.position.z);
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(_gameObject);
        }

        /// <summary>
        /// After SetSpecial, Idle and Special play the variant of the setup: setup 0 plays "Idle1"
        /// and "Special1".
        /// </summary>
        public void PlayAnimation(int state)
        {
            var name = _animationNames[state];
            if (_specialSetup.HasValue && (state == AnimationStates.IDLE || state == AnimationStates.SPECIAL))
            {
                name += _specialSetup.Value + 1;
            }
            _animator.Play(name);
        }

        public bool IsAnimationActive(string name)
        {
            return _animator.GetCurrentAnimatorStateInfo(0).IsName(name);
        }

        public void Flip()
        {
            _spriteRenderer.flipX = !_spriteRenderer.flipX;
        }

        public void SetOpacity(float opacity)
        {
            var color = _spriteRenderer.color;
            color.a = opacity;
            _spriteRenderer.color = color;
        }

        /// <summary>
        /// Shows the carried box or not, and plays the box animation named after the state
        /// (Hide for 5, Show for 6).
        /// </summary>
        public void PlayBoxAnimation(bool withBox, int boxState)
        {
            _boxRenderer.enabled = withBox;
            _boxAnimator.Play(Enum.GetName(typeof(ECharacterAnimationName), boxState));
        }

        public bool IsBoxAnimationActive(string name)
        {
            return _boxAnimator.GetCurrentAnimatorStateInfo(0).IsName(name);
        }

        public void DropBox()
        {
            _boxRenderer.enabled = false;
        }

        public void ChangeAnimator(RuntimeAnimatorController newAnimator)
        {
            _animator.runtimeAnimatorController = newAnimator;
        }

        public void ChangeAnimationSpeed(float newSpeed)
        {
            _animator.speed = newSpeed;
        }

        /// <summary>
        /// The world position of the child "BulletMarker", where shots start, or Vector3.zero
        /// when there is none.
        /// </summary>
        public Vector3 GetBulletMarker()
        {
            var marker = _gameObject.transform.Find(BULLET_MARKER);
            return marker == null ? Vector3.zero : marker.position;
        }

        public void SetSpecial(int setup)
        {
            _specialSetup = setup;
        }

        /// <summary>
        /// A defender of a Mortar or Ballista floor carries ammunition: its box animations run on
        /// the child "Box".
        /// </summary>
        public void WeaponZoneDefender()
        {
            var box = _gameObject.transform.Find(BOX);
            _boxAnimator = box.GetComponent<Animator>();
            _boxRenderer = box.GetComponent<SpriteRenderer>();
        }

        public bool IsDefender()
        {
            return _character != null && _character.Model is DefenderModel;
        }

        public void ChangeTargetByAttacks()
        {
            _changeTargetByAttacks = true;
        }

        /// <summary>
        /// True once after ChangeTargetByAttacks: reading it clears the request, so the squad
        /// changes target once per request.
        /// </summary>
        public bool CanChangeTargetByAttacks()
        {
            var result = _changeTargetByAttacks;
            _changeTargetByAttacks = false;
            return result;
        }
    }
}
