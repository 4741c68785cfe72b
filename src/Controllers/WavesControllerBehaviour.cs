/*
 * Runs one battle as a queue of enemy waves. StartBattle checks that the tower has floors with
 * characters, builds the wave list from the mission, announces the Started state and launches the
 * first wave after a one-second delay. Each WaveDestroyedEvent drops that wave from the list and
 * starts the next one, and an empty list ends the battle as Won. A TowerDestroyEvent, or a
 * character death that leaves no floor with characters, ends it as Lose. The event subscriptions
 * last from Awake to OnDestroy, and the mission and wave list kept by StartBattle back the query
 * methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.UI;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Controllers {
    /// <summary>
    /// GetComponent in Awake relies on this attribute to have a BattleZoneBehaviour on the same
    /// GameObject.
    /// </summary>
    [RequireComponent(typeof(BattleZoneBehaviour))]
    public class WavesControllerBehaviour : MonoBehaviour {
        private const float WAVE_DELAY = 1.0f;

        [Inject]
        public void Inject(Managers.SoundManager soundManager, EventService eventService, EnemyWaveGenerator enemyWaveGenerator, UiService uiService)
        {
            _soundManager   = soundManager;
            _eventService   = eventService;
            _enemyWaveGenerator = enemyWaveGenerator;
            _uiService = uiService;
        }

        public Vector3                  BattleCameraPosition;
        public TowerControllerBehaviour Tower;

        private BattleZoneBehaviour      _battleZone;
        private List<EnemyWave>          _waves;
        private SubscriptionHolder       _subscriptions;
        private EventService             _eventService;
        private EnemyWaveGenerator       _enemyWaveGenerator;
        private Managers.SoundManager    _soundManager;
        private UiService                _uiService;
        private Mission _rememberMission;

        public void Awake() {
            _battleZone    = GetComponent<BattleZoneBehaviour>();
            // This needs _eventService to be set by Inject already. The holder is disposed in
            // OnDestroy, so the handlers stop receiving events.
            _subscriptions = new SubscriptionHolder(_eventService);

            _subscriptions.Subscribe<WaveDestroyedEvent>(handleWaveDestroyed);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDeadEvent);
            _subscriptions.Subscribe<TowerDestroyEvent>(handleTowerDestroyEvent);
        }

        public void OnDestroy() {
            _subscriptions.Dispose();
        }

        public void StartBattle(Mission mission)
        {
            _rememberMission = mission;
            var floors = Tower.GetFloorsWithCharacters();

            // With no floor holding characters, the trainer message is shown and the battle never
            // starts: no Started event is sent, and _waves keeps its previous value.
            if (!floors.Any())
            {
                _uiService.AddToBackstack("TrainerMessage", new TrainerMessageParams("need-heroes-on-tower"));
                return;
            }

            _waves = _enemyWaveGenerator.GenerateFromMission(mission);
            _eventService.SendMessage(new BattleStateChangeEvent(EBattleState.Started, _waves));

            startNextWave();
        }

        public void StopBattle() {
            finishBattle(EBattleState.Lose);
        }

        public void LeaveBattle()
        {
            _eventService.SendMessage(new BattleStateChangeEvent(EBattleState.Leave));
        }

        public int GetCurrentMissionId()
        {
            return _rememberMission.Id;
        }

        public int GetKilledWavesCount()
        {
            // Valid only after StartBattle has generated _waves. For example, a mission with 5
            // waves and 2 still queued reports 3.
            return _rememberMission.Waves.Count - _waves.Count;
        }

        public int GetCurrentMissionLevel()
        {
            return _rememberMission.Level;
        }

#region Helper

        private void finishBattle(EBattleState state) {
            _eventService.SendMessage(new BattleStateChangeEvent(state));
        }

        private void startNextWave() {
            if (!_waves.Any()) {
                finishBattle(EBattleState.Won);
                return;
            }

            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.StartWave));
            _soundManager.SoundPlayByType("NextWave");

            // The head of the list is the wave in play, and it stays there until its
            // WaveDestroyedEvent removes it. The coroutine is started by name, so startWave is
            // looked up through its method name.
            StartCoroutine("startWave", _waves[0]);
        }

        IEnumerator startWave(EnemyWave wave) {
            yield return new WaitForSeconds(WAVE_DELAY);
            _battleZone.StartWave(wave);
            yield return null;
        }

#endregion

#region EventHandlers

        private bool handleTowerDestroyEvent(TowerDestroyEvent e) {
            StopBattle();
            return true;
        }

        private bool handleWaveDestroyed(WaveDestroyedEvent waveDestroyedEvent) {
            _waves.Remove(waveDestroyedEvent.Wave);
            startNextWave();
            return true;
        }

        private bool handleCharacterDeadEvent(CharacterDeadEvent characterDeadEvent) {
            var floors = Tower.GetFloorsWithCharacters();

            if (!floors.Any()) {
                finishBattle(EBattleState.Lose);
            }

            return true;
        }

#endregion
    }
}
