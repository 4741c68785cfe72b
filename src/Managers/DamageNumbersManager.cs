/*
 * Shows floating damage numbers for characters by routing damage events to a per-character
 * sub-manager, which is created on first need and stored in a dictionary. Damage and death events
 * both make sure a character has an entry, but only damage events register a value. Each frame,
 * Tick forwards to every stored sub-manager. All three event subscriptions are made in the
 * constructor and released in Dispose.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;


namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Keeps one CharacterDamageNumbersManager per damaged character and ticks them all each frame;
    /// the map is emptied whenever the battle leaves the Started state.
    /// </summary>
    public class DamageNumbersManager : IDisposable,ITickable
    {
        private EventService _eventService;
        private ObjectFactory _objectFactory;

        private TimeService _timeService;

        private SubscriptionHolder _subscriptions;

        private GameObject _canvas;

        /// <summary>
        /// There is at most one sub-manager per character. Entries are removed only by a
        /// battle-state change or by Dispose, never one by one.
        /// </summary>
        private readonly Dictionary<CharacterBehaviour, CharacterDamageNumbersManager> _numbersManagers =
            new Dictionary<CharacterBehaviour, CharacterDamageNumbersManager>();


        public DamageNumbersManager(EventService eventService, ObjectFactory objectFactory, GameObject damageNumbersCanvas, TimeService timeService)
        {
            _eventService = eventService;
            _objectFactory = objectFactory;
            _timeService = timeService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<CharacterTakesDamageEvent>(handleCharacterTakesDamage);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDead);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChanged);

            _canvas = damageNumbersCanvas;
        }

        public void Tick()
        {
            foreach (var numbersManager in _numbersManagers)
                numbersManager.Value.Tick();
        }
        /// <summary>
        /// Unsubscribing before the clear stops any later event from re-adding entries to a map
        /// that is being discarded.
        /// </summary>
        public void Dispose()
        {
            _subscriptions.Dispose();
            _numbersManagers.Clear();
        }

        /// <summary>
        /// The entry is created lazily, so the first hit on a character builds its sub-manager from
        /// the shared factory, canvas and time service. Later hits reuse that sub-manager.
        /// </summary>
        private bool handleCharacterTakesDamage(CharacterTakesDamageEvent e)
        {
            if (!_numbersManagers.ContainsKey(e.Character))
                _numbersManagers[e.Character] = new CharacterDamageNumbersManager(_objectFactory, _canvas, _timeService);
            _numbersManagers[e.Character].RegisterDamage(e.Character, e.Value, e.Type);
            return true;
        }

        /// <summary>
        /// The event carries an object whose CharacterBehaviour component is used as the key. A
        /// dead character still gets an entry if it had none, but no damage is registered for it.
        /// </summary>
        private bool handleCharacterDead(CharacterDeadEvent e)
        {
            CharacterBehaviour character = e.Character.GetComponent<CharacterBehaviour>();
            if (!_numbersManagers.ContainsKey(character))
                _numbersManagers[character] = new CharacterDamageNumbersManager(_objectFactory, _canvas, _timeService);
            return true;
        }

        private bool handleBattleStateChanged(BattleStateChangeEvent e)
        {
            // Every state other than Started drops all per-character managers, so numbers do not
            // carry over between battles.
            if (e.State != EBattleState.Started)
                _numbersManagers.Clear();
            return true;
        }

    }
}
