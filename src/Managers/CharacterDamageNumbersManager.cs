/*
 * Shows floating damage numbers and merges the hits of one element that arrive within a short
 * window into a single number. The manager keeps a growing list of slots and sends each hit to the
 * slot already holding that element, else to a free slot, else to a new slot. A slot's index sets
 * its screen offset. Each slot queues its hits and starts a GameTimer on the first one. When the
 * owner's Tick finds the timer done, the slot sums the queue and spawns one number above the
 * target. Slots are never removed, only reused.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.AI.Character;
using System.Linq;
using Assets.Scripts.AI.Armory;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;

namespace Assets.Scripts.Managers
{
    public class DamageNumberRecord
    {
        /// <summary>
        /// Summed in place, so the first queued record carries the total of its window.
        /// </summary>
        public int Value;
        public CharacterBehaviour Target;
        public ESpecialDamageType DamageType;

        public DamageNumberRecord(int value, CharacterBehaviour target, ESpecialDamageType damageType)
        {
            Value = value;
            Target = target;
            DamageType = damageType;
        }
    }

    public class DamageNumberSpawn
    {
        private TimeService _timeService;
        private int _index;
        private List<DamageNumberBehaviour> _numbers;
        private ObjectFactory _objectFactory;
        private GameObject _canvas;
        private Queue<DamageNumberRecord> _queue;

        /// <summary>
        /// The offset grows with the slot index: slot 3 is drawn at (36, 36, 0) from the target.
        /// </summary>
        private Vector3 SHIFT = new Vector3(12.0f, 12.0f, 0.0f);
        private float UNION_TIME = 0.4f;

        private GameTimer _timer;
        public ESpecialDamageType DamageType;

        public DamageNumberSpawn(int index, ObjectFactory objectFactory, GameObject canvas, TimeService timeService)
        {
            _timeService = timeService;
            _index = index;
            _numbers = new List<DamageNumberBehaviour>();
            _objectFactory = objectFactory;
            _canvas = canvas;
            _queue = new Queue<DamageNumberRecord>();
        }

        public void Tick()
        {
            if (_timer != null && _timer.Update())
            {
                if (_queue.Any())
                {
                    // Target and element come from the first record. Example: hits of 5, 7 and 3
                    // show one 15 on the first hit's target.
                    DamageNumberRecord record = _queue.Dequeue();
                    while (_queue.Any())
                    {
                        record.Value += _queue.Dequeue().Value;
                    }
                    releaseRecord(record);
                }
                // Cleared even when nothing was queued, so the next Enqueue opens a fresh window.
                _timer = null;
            }
        }

        public void Enqueue(DamageNumberRecord record)
        {
            _queue.Enqueue(record);

            // The window starts at the first hit and is not extended by later ones; the slot
            // takes that hit's element at once.
            if (_timer == null)
            {
                _timer = new GameTimer(_timeService, UNION_TIME, false);
                DamageType = record.DamageType;
            }
        }

        public void Add(DamageNumberBehaviour number)
        {
            _numbers.Add(number);
            // The slot's element follows the number most recently added to it.
            DamageType = number.DamageType;
        }

        public void Remove(DamageNumberBehaviour number)
        {
            _numbers.Remove(number);
        }

        public bool IsFree()
        {
            // A slot is free only with no live numbers and no pending hits.
            return !_numbers.Any() && !_queue.Any();
        }

        public Vector3 GetShift()
        {
            return SHIFT * _index;
        }

        private void releaseRecord(DamageNumberRecord record)
        {
            // If the canvas or target is gone, the sum is dropped and no number is added, which
            // leaves the slot free.
            if (_canvas != null &&
                record.Target != null &&
                record.Target.gameObject != null)
            {
                FactoryDescription description = FactoryDescriptionBuilder.Object(EFactoryType.FX)
                    .Parent(_canvas)
                    .AtPosition(record.Target.transform.position)
                    .Prefab("DamageNumber")
                    .Build();
                GameObject source = _objectFactory.Create(description);

                // Overrides the factory's placement with the target position plus this slot's
                // offset.
                source.transform.position = record.Target.transform.position + GetShift();

                DamageNumberBehaviour number = source.GetComponent<DamageNumberBehaviour>();

                number.SetValue(record.Value, record.DamageType);
                number.SetParent(this);
                Add(number);
            }
        }
    }

    public class CharacterDamageNumbersManager
    {
        private ObjectFactory _objectFactory;
        private GameObject _canvas;
        private TimeService _timeService;

        private List<DamageNumberSpawn> _spawnPoints;

        public CharacterDamageNumbersManager(ObjectFactory objectFactory, GameObject canvas, TimeService timeService)
        {
            _objectFactory = objectFactory;
            _timeService = timeService;
            _canvas = canvas;
            _spawnPoints = new List<DamageNumberSpawn>();
        }

        public void Tick()
        {
            foreach (DamageNumberSpawn point in _spawnPoints)
            {
                point.Tick();
            }
        }

        public void RegisterDamage(CharacterBehaviour target, int value, ESpecialDamageType damageType)
        {
            DamageNumberSpawn spawn = findDamageNumberSpawn(damageType);
            DamageNumberRecord record = new DamageNumberRecord(value, target, damageType);
            spawn.Enqueue(record);
        }

        private DamageNumberSpawn findDamageNumberSpawn(ESpecialDamageType damageType)
        {
            // A slot takes the element of the hits it is summing as soon as the first one comes,
            // and is not free while it sums them.
            DamageNumberSpawn spawn = _spawnPoints.Where(p => p.DamageType == damageType).FirstOrDefault();

            // A slot keeps its element after it frees, so a matching slot is chosen even when
            // busy, and those hits join its current window.
            if (spawn != null)
            {
                return spawn;
            }

            // A free slot of another element is reused, and Enqueue gives it the new element.
            DamageNumberSpawn spawnFree = _spawnPoints.Where(p => p.IsFree()).FirstOrDefault();

            if (spawnFree != null)
            {
                return spawnFree;
            }

            // The new index equals the old count, so each added slot is drawn one step further
            // from the target.
            DamageNumberSpawn fresh = new DamageNumberSpawn(_spawnPoints.Count, _objectFactory, _canvas, _timeService);
            _spawnPoints.Add(fresh);
            return fresh;
        }
    }
}
