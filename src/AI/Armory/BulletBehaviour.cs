/*
 * Drives one pooled projectile from launch to removal. Each shot starts with Initialize, which
 * must run after Inject. Initialize calls applySettings to pick an aim point and a hit roll for
 * the weapon's collision type. CalculateThrowForce then turns that path into a launch velocity,
 * which is fired as an impulse. After launch, Update turns the sprite along its velocity and runs
 * the stop and destroy countdowns, while OnTriggerEnter2D turns ground and character contacts into
 * damage, tower damage and explosions. Per-shot fields such as _target, _hit and _willHit carry
 * state between these steps, and a character death event clears _target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.AI.Armory
{
    public class BulletBehaviour : PoolObject
    {
        /// <summary>
        /// Tag that OnTriggerEnter2D compares against to tell ground contacts apart from contacts
        /// with characters or floors.
        /// </summary>
        private static string GROUND_TAG = "PathGround";

        /// <summary>
        /// Seconds after a contact before the body is frozen as kinematic; Update counts this down
        /// only once a contact has started it.
        /// </summary>
        public float StopTime;
        /// <summary>
        /// Seconds after a contact before hideBullet returns the bullet.
        /// </summary>
        public float DestroyTime;
        /// <summary>
        /// Delay passed to ParticlesHideScript.Hide when the detached particles are put away.
        /// </summary>
        public float ParticlesTime;


        private EventService _eventService;

        private EffectsManager _effectsManager;

        /// <summary>
        /// Holds the death-event subscription made in Inject; OnDestroy disposes it.
        /// </summary>
        private SubscriptionHolder _subscriptons;

        private TimeService _timeService;

        private SoundManager _soundManager;

        private TowerControllerBehaviour _towerController;


        /// <summary>
        /// handleEnemyDeath sets this to null when this character dies, so the identity checks in
        /// OnTriggerEnter2D stop matching it.
        /// </summary>
        private GameObject _target;
        /// <summary>
        /// Aim point after the offsets from applySettings; it is used for the launch solve and for
        /// the overshoot check in Update.
        /// </summary>
        private Vector3 _destinationPoint;
        private Vector3 _initialPoint;
        private Vector3 _direction;
        /// <summary>
        /// Weapon of the current shot; applySettings may overwrite its Amplitude before the launch
        /// solve reads it.
        /// </summary>
        private WeaponModel _weapon;
        private Rigidbody2D _rigidbody2D;
        private float _accuracy;
        private bool _directTrajectoryOnly;
        /// <summary>
        /// Result of the per-shot hit roll. The final damage block in OnTriggerEnter2D requires
        /// both this and _hit.
        /// </summary>
        private bool _willHit;
        private bool _stopTimerActive;
        private float _stopTimer;
        private bool _destroyTimerActive;
        private float _destroyTimer;
        private string _targetTag;
        /// <summary>
        /// Marks that this shot has already struck, so every later non-ground trigger is ignored.
        /// </summary>
        private bool _hit;
        private bool _canDetachParticles;
        private bool _removeBullerFromParent;

        [Inject]
        public void Inject(EventService eventService, 
                           TimeService timeService, 
                           EffectsManager effectsManager,
                           SoundManager soundManager, 
                           TowerControllerBehaviour towerController)
        {
            _eventService = eventService;
            _subscriptons = new SubscriptionHolder(eventService);
            // Subscribed once, not on every Initialize, so a pooled bullet holds one handler.
            _subscriptons.Subscribe<CharacterDeadEvent>(message => handleEnemyDeath(message));
            _timeService = timeService;
            _effectsManager = effectsManager;
            _soundManager = soundManager;
            _towerController = towerController;
        }

        /// <summary>
        /// The target must be non-null, because its tag and position are read at once. Every timer
        /// and flag is reset here because the same pooled object is reused from shot to shot.
        /// </summary>
        public void Initialize(WeaponModel weapon, GameObject target)
        {
            _weapon = weapon;
            _target = target;
            // The tag is kept because Arrow hits accept any object that carries it, not only the
            // target itself.
            _targetTag = target.tag;
            _destinationPoint = target.transform.position;
            // Must run before _initialPoint is read, because the Explosion branch can shift
            // transform.position by (-70, +70). The hit roll starts false on every shot.
            _willHit = false;
            applySettings();
            _stopTimerActive = false;
            _stopTimer = StopTime;
            _destroyTimerActive = false;
            _destroyTimer = DestroyTime;
            _hit = false;
           

            // These are re-enabled because a ground contact or Explode may have turned them off
            // during the previous use of this pooled object.
            gameObject.GetComponent<SpriteRenderer>().enabled = true;
            gameObject.GetComponent<BoxCollider2D>().enabled = true;
            if (gameObject.transform.childCount > 0 )
            {
                var trail = gameObject.transform.GetChild(0).Find("trail");
                if (trail != null)
                {
                    var trailRenderer = trail.gameObject.GetComponent<TrailRenderer>();
                    // Clearing the trail removes its old points, so no streak is drawn from the
                    // previous shot's end to the new spawn point.
                    if(trailRenderer != null) trailRenderer.Clear();
                }
            }
            
            _initialPoint = transform.position;
            _direction = Vector3.Normalize(_destinationPoint - transform.position);
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _directTrajectoryOnly = weapon.OnlyDirectTrajectory;

            _direction = CalculateThrowForce(_initialPoint, _destinationPoint, weapon.Amplitude, _directTrajectoryOnly);

            // An impulse changes velocity by force divided by mass, so multiplying by mass makes
            // the body start with exactly the computed velocity.
            _direction = _direction * _rigidbody2D.mass;
            _rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
            _rigidbody2D.AddForce(_direction, ForceMode2D.Impulse);
        }

        /// <summary>
        /// Adjusts the aim point, the spawn point, the sorting order and _willHit according to the
        /// weapon's collision type. Every type except Floor then raises the aim point by a random
        /// 10 to 25 units.
        /// </summary>
        private void applySettings()
        {
            const float maxSpread = 50f;
            switch (_weapon.CollisionType)
            {
                case ECollisionType.Explosion:
                    // Targets within 250 units in x get a fixed aim 20 units further left and a
                    // spawn point moved 70 units up and left. Targets farther away get a random x
                    // within ±50 of the target.
                    if (Mathf.Abs(_target.transform.position.x - transform.position.x) < 250f)
                    {
                        _destinationPoint.x -= 20f;
                        transform.position = transform.position + new Vector3(-1f, 1f, 0) * 70f;
                    }
                    else
                    {
                        _destinationPoint.x = UnityEngine.Random.Range(_destinationPoint.x - maxSpread, _destinationPoint.x + maxSpread);
                    }
                    break;
                case ECollisionType.Arrow:
                    _willHit = true;
                    transform.GetComponent<SpriteRenderer>().sortingOrder = 1;
                    var spread = maxSpread;
                    // Spread shrinks as accuracy grows. For example, accuracy 0.8 gives 50 × 0.2 =
                    // 10, so x lands within ±10 of the target. Arrows always roll a hit.
                    spread *= 1f - _weapon.Accuracy;
                    _destinationPoint.x = UnityEngine.Random.Range(_destinationPoint.x - spread, _destinationPoint.x + spread);
                    break;

                case ECollisionType.Bullet:
                    // Hit chance is the accuracy as a percentage. For example, accuracy 0.7 hits
                    // when the float roll in 0–100 is at most 70.
                    if (_weapon.Accuracy * 100f >= UnityEngine.Random.Range(0f, 100f))
                    {
                      _willHit = true;
                    }
                    break;

                case ECollisionType.BallistaArrow:
                    if (Mathf.Abs(_target.transform.position.x - transform.position.x) > 250f)
                    {
                        // Far targets get a flatter arc (160) and near ones a higher arc (180).
                        // The value is written into the shared weapon model, and
                        // CalculateThrowForce reads it from there.
                        _weapon.Amplitude = 160f;
                    }
                    else
                    {
                        _weapon.Amplitude = 180f;
                    }

                    // This uses the integer overload, so the roll is 0–99. Accuracy 0.7 then hits
                    // on 71 of the 100 values.
                    if (_weapon.Accuracy * 100f >= UnityEngine.Random.Range(0, 100))
                    {
                        transform.GetComponent<SpriteRenderer>().sortingOrder = -1;
                        _willHit = true;
                    }
                    break;
                case ECollisionType.Floor:
                    // Floor shots aim at a random height inside the target's box. For example, a
                    // collider 100 units high gives +30 to +90 above the target position.
                    _destinationPoint.y += UnityEngine.Random.Range(30f, _target.GetComponent<BoxCollider2D>().size.y - 10f);
                    break;
            }

            if (_weapon.CollisionType != ECollisionType.Floor)
            {
                _destinationPoint.y += UnityEngine.Random.Range(10f, 25f);
            }
        }

        /// <summary>
        /// A direct trajectory returns a fixed speed of 700 along the straight line. For example,
        /// dx 300 and dy 400 give a distance of 500 and a velocity of (420, 560). Otherwise the
        /// method picks a flight time and solves for the parabola that reaches the target in that
        /// time.
        /// </summary>
        private Vector3 CalculateThrowForce (Vector3 originPosition, Vector3 targetPosition, float amplitude, bool directTrajectory)
        {
            if (directTrajectory)
            {
                var force = 700f;
                var dx = targetPosition.x - originPosition.x;
                var dy = targetPosition.y - originPosition.y;
                var dist = Math.Sqrt(dx*dx + dy*dy);
                dx = (float)(dx/dist);
                dy = (float)(dy/dist);
                return new Vector3(dx*force, dy*force, 0f);
            }
            // Downward acceleration is the gravity scale times the y component of Physics.gravity,
            // so it is negative when gravity points down.
            var gravity = _rigidbody2D.gravityScale*Physics.gravity.y;
            var dY = targetPosition.y - originPosition.y;
            var dX = targetPosition.x - originPosition.x;
            // Close shots (|dX| < 170) take the time needed to fall through the height difference
            // dY, which is √(2|dY/g|).
            if (Math.Abs(dX) < 170)
            {
                var t = Mathf.Sqrt(2f*Math.Abs(dY/gravity));
                return CalculateParabolicTrajectoryVelocity(originPosition, targetPosition, t);
            }
            else
            {
                // Far shots scale the time by amplitude/150, so an amplitude of 150 gives
                // √(2|dX/g|) and a larger amplitude gives a longer, higher arc.
                var t = amplitude/150f*Mathf.Sqrt(2f*Math.Abs(dX/gravity));
                return CalculateParabolicTrajectoryVelocity(originPosition, targetPosition, t);
            }
        }

        /// <summary>
        /// Solves for the start velocity whose path reaches the target after time t. The x speed is
        /// constant, and the y speed is chosen so that vy·t + ½g·t² equals dY. For example, g =
        /// −10, t = 2, dX = 100 and dY = 0 give vx = 50 and vy = (0 + 20)/2 = 10.
        /// </summary>
        private Vector3 CalculateParabolicTrajectoryVelocity(Vector3 origin, Vector3 target, float t)
        {
            var gravity = _rigidbody2D.gravityScale*Physics.gravity.y;
            var dY = target.y - origin.y;
            var dX = target.x - origin.x;
            
            var velocityX = dX/t;
            var velocityY = (dY - 0.5f*gravity*t*t)/t;
            return new Vector3(velocityX, velocityY, 0f);
        }

        /// <summary>
        /// Returns true in every case.
        /// </summary>
        private bool handleEnemyDeath(CharacterDeadEvent arg)
        {
            if (arg.Character.gameObject == _target)
            {
                _target = null;
            }
            return true;
        }

        private void opacity()
        {
            var vDestination = new Vector3(-_destinationPoint.x + _initialPoint.x, -_destinationPoint.y + _initialPoint.y, 0f);
            var destinationDistanceAbsolute = (float)Math.Sqrt(vDestination.x*vDestination.x + vDestination.y*vDestination.y);

            var vCurrent = new Vector3(-_initialPoint.x + transform.position.x, -_initialPoint.y + transform.position.y, 0f);
            var currentDistanceAbsolute = (float)Math.Sqrt(vCurrent.x*vCurrent.x + vCurrent.y*vCurrent.y);
            
            var alpha = 2f - currentDistanceAbsolute/destinationDistanceAbsolute*2f;
            if (alpha <= 1f)
            {
                gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, alpha);
            }
        }

        /// <summary>
        /// While the time service is inactive, this returns early, so rotation, the overshoot check
        /// and both countdowns pause.
        /// </summary>
        public void Update()
        {
            if (!_timeService.Active)
            {
                return;
            }
            
            var velocity = _rigidbody2D.velocity;
            if (velocity != Vector2.zero)
            {
                // The sprite faces its direction of travel; for example, a velocity of (0, 5)
                // gives 90°.
                float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            }
            
            // The bullet is hidden once it has passed the aim point by more than 20 units in its
            // direction of travel. For example, a start x of 500 and an aim x of 200 mean it moves
            // left, so it is hidden below x = 180.
            if (_initialPoint.x - _destinationPoint.x > 0f)
            {
                if (_destinationPoint.x - transform.position.x > 20f)
                {
                    hideBullet();
                }
            }
            else if (transform.position.x - _destinationPoint.x > 20f)
            {
                hideBullet();
            }

            // Once the stop countdown runs out, the body is held in place as kinematic with zero
            // velocity.
            if (_stopTimerActive)
            {
                if (_stopTimer > 0f)
                {
                    _stopTimer -= Time.deltaTime;
                }
                else
                {
                    gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    gameObject.GetComponent<Rigidbody2D>().isKinematic = true;
                }
            }

            if (_destroyTimerActive)
            {
                if (_destroyTimer > 0f)
                {
                    _destroyTimer -= Time.deltaTime;
                }
                else
                {
                    hideBullet();
                }
            }
        }

        private void detachParticles()
        {
            if (transform.childCount == 0)
                return;
            var particles = transform.GetChild(0);
            particles.parent = null;
            
            if (_weapon.BulletKind == "MortarShot" && _weapon.CollisionType != ECollisionType.Floor)
            {
                particles.position += new Vector3(0f, 20f, 0f);
            }
            
            var particlesDeleteScript = particles.GetComponent<ParticlesDeleteScript>();
            if (particlesDeleteScript != null)
            {
                particlesDeleteScript.StartDestroy();
            }
        }

        /// <summary>
        /// Releases the death-event subscription that Inject made.
        /// </summary>
        public void OnDestroy()
        {
            _subscriptons.Dispose();
        }

        /// <summary>
        /// Plays the hit sound and spawns the explosion effect, if the weapon has one. Only the
        /// Explosion collision type goes on to deal area damage and to hide the sprite and the
        /// particles.
        /// </summary>
        private void Explode(Collider2D collider)
        {
            _soundManager.SoundPlayByType(_weapon.HitSoundKind);
            if (!string.IsNullOrEmpty(_weapon.ExplosionEffect))
            {
                var position = Vector3.zero;
                if (_weapon.CollisionType == ECollisionType.Explosion)
                {
                    // Explosion effects sit at the contact collider's transform y plus half its
                    // bounds height and its offset. Every other type uses the bullet's own
                    // position.
                    position = new Vector3(transform.position.x, collider.transform.position.y + collider.bounds.size.y / 2 + collider.offset.y, 0f);
                }
                else
                {
                    position = new Vector3(transform.position.x, transform.position.y, 0f);
                }
                _effectsManager.CreateEffectAtPosition(position, _weapon.ExplosionEffect, string.Empty);
            }
            if (_weapon.CollisionType != ECollisionType.Explosion)
            {
                return;
            }
            // Area damage is a horizontal ray at the fixed height y = 165 that spans the radius on
            // each side. For example, radius 40 at bullet x 300 sweeps from x 260 to x 340.
            var origin = new Vector2(transform.position.x - _weapon.ExplosionRadius, 165f);
            var hits = Physics2D.RaycastAll(origin, Vector2.right, _weapon.ExplosionRadius * 2f);
            foreach (var hit in hits)
            {
                var enemy = hit.transform.GetComponent<CharacterBehaviour>();
                // Characters at zero health are skipped, so dead ones receive no more damage
                // events.
                if (enemy != null && enemy.Model.Health.Value != 0)
                {
                    _eventService.SendMessage<CharacterDamageInflictedEvent>(new CharacterDamageInflictedEvent(enemy, _weapon));
                }
            }
            gameObject.GetComponent<SpriteRenderer>().enabled = false;
            hideParticles();
        }

        /// <summary>
        /// A ground contact stops the bullet, starts both countdowns and may explode it. Any other
        /// contact is resolved by collision type and counts only once per shot. Explosion shots
        /// ignore every non-ground contact.
        /// </summary>
        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.tag == GROUND_TAG)
            {
                // Disabling the collider stops any further trigger from this bullet.
                gameObject.GetComponent<BoxCollider2D>().enabled = false;
                gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                gameObject.GetComponent<Rigidbody2D>().isKinematic = true;
                _stopTimerActive = true;
                _destroyTimerActive = true;
                if (_weapon.Explodes)
                {
                    Explode(collision);
                }
            }
            else
            {
                if (_weapon.CollisionType == ECollisionType.Explosion || _hit)
                    return;
                
                var enemy = collision.gameObject.GetComponent<CharacterBehaviour>();
                
                switch (_weapon.CollisionType)
                {
                    case ECollisionType.Arrow:
                        if (collision.tag != _targetTag)
                        {
                            return;
                        }
                        // _hit is set before the health check, so an arrow that reaches a dead or
                        // non-character object with the target's tag is still used up but deals no
                        // damage.
                        _hit = true;
                        if (enemy == null || enemy.Model.Health.Value == 0)
                        {
                            return;
                        }
                        if (_removeBullerFromParent)
                        {
                            gameObject.transform.SetParent(enemy.transform);
                        }
                        // A sorting order of −1 draws the arrow behind the character it hit.
                        gameObject.GetComponent<SpriteRenderer>().sortingOrder = -1;
                        _stopTimerActive = true;
                        _destroyTimerActive = true;
                        if (_weapon.Explodes)
                        {
                            Explode(collision);
                        }
                        if (_weapon.TowerDamage > 0)
                        {
                            _eventService.SendMessage(new TowerTakesDamageEvent(_weapon));
                        }
                        break;

                    case ECollisionType.Bullet:
                        // Only the original target counts. Once the target has died, _target is
                        // null and this never matches.
                        if (_target == collision.gameObject)
                        {
                         _hit = true;
                          
                         // The bullet is hidden at once on a hit; whether it deals damage is
                         // decided by the _willHit block below.
                         hideBullet();
                         _stopTimerActive = true;
                         _destroyTimerActive = true;
                        }
                        break;

                    case ECollisionType.BallistaArrow:
                        if (_target == collision.gameObject)
                        {
                            _hit = true;
                            // Hits draw behind the target and misses in front of it; the damage
                            // itself comes from the final block.
                            if (_willHit)
                            {
                                gameObject.GetComponent<SpriteRenderer>().sortingOrder = -1;
                            }
                            else
                            {
                                gameObject.GetComponent<SpriteRenderer>().sortingOrder = 1;
                            }
                        }
                        break;
                        
                    case ECollisionType.Floor:
                        if (_target == collision.gameObject)
                        {
                            var floor = collision.gameObject.GetComponent<DefenceZoneBehaviour>();
                            var toDamage = new List<DefenceZoneBehaviour>();
                            toDamage.Add(floor);
                            if (_weapon.SplashOnFloors)
                            {
                                // With splash enabled, the tower controller's list replaces the
                                // single floor. Explode then runs only if that list contains the
                                // floor that was hit.
                                toDamage = _towerController.GetSplashFloors(floor);
                            }
                            foreach (var floorToDamage in toDamage)
                            {
                                _hit = true;
                                _stopTimerActive = true;
                                _destroyTimerActive = true;
                                // Picks up to CharactersCount distinct characters at random. Each
                                // pick is removed from the list so it cannot be chosen again. For
                                // example, 5 attached characters and a count of 2 give two
                                // different random victims.
                                if (_weapon.CharactersCount > 0)
                                {
                                    var enemies = floorToDamage.GetAttachedCharacters().Select(s => s.GetComponent<CharacterBehaviour>()).ToList();

                                    var count = Math.Min(enemies.Count, _weapon.CharactersCount);
                                    for (var i = 0; i < count; i++)
                                    {
                                        var index = UnityEngine.Random.Range(0, enemies.Count);
                                        var character = enemies[index];
                                        _eventService.SendMessage<CharacterDamageInflictedEvent>(new CharacterDamageInflictedEvent(character, _weapon));
                                        enemies.RemoveAt(index);
                                    }
                                }
                                if (_weapon.Explodes && floorToDamage == floor)
                                {
                                    // Explodes once, at the floor hit; the tower damage below is
                                    // still sent once per damaged floor.
                                    Explode(collision);
                                }
                                if (_weapon.TowerDamage > 0)
                                {
                                    _eventService.SendMessage(new TowerTakesDamageEvent(_weapon));
                                }
                            }
                        }
                        break;
                }

                // Damage goes to the character component of the object that was touched. Arrows
                // always qualify, Bullet and BallistaArrow qualify only if they won the accuracy
                // roll, and Floor shots never reach this block, since they never set _willHit.
                if (_hit && _willHit)
                {
                    if (enemy != null && enemy.Model.Health.Value > 0)
                    {
                        _eventService.SendMessage(new CharacterDamageInflictedEvent(enemy, _weapon));
                    }
                }
            }
        }

        /// <summary>
        /// Exploding weapons skip hiding the particles here. Explode hides them itself, but only
        /// for the Explosion collision type.
        /// </summary>
        private void hideBullet()
        {
            if (!_weapon.Explodes)
            {
                hideParticles();
            }
            Hide();
        }

        /// <summary>
        /// Uses the first child as the particle holder. It is detached so that hiding the bullet
        /// does not take the particles with it, then the child named trailMarker is destroyed and
        /// ParticlesHideScript pools the holder after ParticlesTime.
        /// </summary>
        private void hideParticles()
        {
            if (gameObject.transform.childCount <= 0)
                return;
            var particles = gameObject.transform.GetChild(0);
            
            // Particles of non-Floor MortarShot bullets are raised by 15 units before they are
            // detached.
            if (_weapon.BulletKind == "MortarShot" && _weapon.CollisionType != ECollisionType.Floor)
            {
                particles.position += new Vector3(0f,15f,0f);
            }
            
            particles.parent = null;
            var marker = particles.Find("trailMarker");
            if (marker != null)
            {
                Destroy(marker.gameObject);
            }
            var particlesHideScript = particles.GetComponent<ParticlesHideScript>();
            if (particlesHideScript != null)
            {
                particlesHideScript.Hide(ParticlesTime); 
            }
        }
    }
}
