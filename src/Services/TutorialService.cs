/*
 * Drives the tutorial overlay. When the scene's GameManager allows it, the service loads saved
 * progress from PlayerPrefs, spawns the tutorial UI and loads a stage model from Resources. It
 * then follows TutorialStatusEvent messages to advance, skip or finish, saving after each one.
 * Other systems query it to gate features, taps and buttons, and while no overlay exists every
 * gate is open. The saved stage is rewound to the start of its checkpoint block, so a restarted
 * game resumes at that block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Services
{

    public class TutorialService
    {
        /// <summary>
        /// Stage bounds for GetGoldShift: below 3 it counts all mission rewards, and below 21 only
        /// the second mission's.
        /// </summary>
        private const int FIRST_BATTLE_FINISH_STAGE = 3;
        private const int SECOND_BATTLE_FINISH_STAGE = 21;

        /// <summary>
        /// Set when the overlay is created and cleared on Finish; InputService reads it to ignore
        /// Escape.
        /// </summary>
        public bool Showing;
        private TutorialBehaviour _tutorial;
        private TutorialModel _model;
        private bool _tutorialFinished;
        private int _stageNum;

        private EventService _eventService;
        private ObjectFactory _objectFactory;

        private SubscriptionHolder _subscriptions;
        private YandexMetricaAdapter _yandexMetricaAdapter;

        public TutorialService(
          EventService eventService,
          ObjectFactory objectFactory,
          YandexMetricaAdapter yandexMetricaAdapter)
        {
            _eventService = eventService;
            _objectFactory = objectFactory;
            _yandexMetricaAdapter = yandexMetricaAdapter;

            // Without a GameManager, or with its ShowTutorial off, the service does nothing
            // further. There is no subscription and no load, _tutorial stays null, and every Can
            // check returns true.
            if (!canShowTutorial())
            {
                return;
            }

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<TutorialStatusEvent>(handleTutorialStatusEvent);

            // The fresh-start reset runs before load, so load reads the cleared progress.
            checkFreshTutorial();

            load();
        }

        public bool HasPlayingStage()
        {
            return _tutorial != null && _tutorial.HasPlayingStage();
        }

        public bool HasWaitSpriteClick()
        {
            return _tutorial != null && _tutorial.HasWaitSpriteClick();
        }

        public string GetTabToOpen()
        {
            if (_tutorial != null)
            {
                return _tutorial.GetTabToOpen();
            }

            return string.Empty;
        }

        public List<Mission> GetMissions()
        {
            if (_tutorial != null)
            {
                return _tutorial.GetMissions();
            }

            return null;
        }

        /// <summary>
        /// Reads _model directly. It is set only when the overlay was created and is null
        /// otherwise.
        /// </summary>
        public Mission GetMission(int id)
        {
            return _model.Missions.FirstOrDefault(m => m.Id == id);
        }

        public bool CanUseSpells()
        {
            if (_tutorial == null)
            {
                return true;
            }

            // A feature unlocks once any stage up to the current one enables it, and then stays
            // on. If only stage 2 enables it, stage 5 allows it and stage 1 does not.
            for (int i = 0; i <= _stageNum && i < _model.Stages.Count; i++)
            {
                if (_model.Stages[i].SpellsPanel)
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanDamageOnDefenders()
        {
            if (_tutorial == null)
            {
                return true;
            }

            // Same cumulative rule as for spells, applied to DamageOnDefenders.
            for (int i = 0; i <= _stageNum && i < _model.Stages.Count; i++)
            {
                if (_model.Stages[i].DamageOnDefenders)
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanUseTacticalPause()
        {
            if (_tutorial == null)
            {
                return true;
            }

            for (int i = 0; i <= _stageNum && i < _model.Stages.Count; i++)
            {
                if (_model.Stages[i].PauseButton)
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanAttackEnemiesOnWay()
        {
            if (_tutorial == null)
            {
                return true;
            }

            return _tutorial.CanAttackEnemiesOnWay();
        }

        public bool CanPressSprite(string backlight)
        {
            return _tutorial == null || (_tutorial != null && _tutorial.CanPressSprite(backlight));
        }

        public bool CanPressButton(string button)
        {
            return _tutorial == null || (_tutorial != null && _tutorial.CanPressButton(button));
        }

        public int GetGoldShift()
        {
            if (_tutorial != null)
            {
                if (_stageNum < FIRST_BATTLE_FINISH_STAGE)
                {
                    // Before stage 3, the first reward count of every mission is summed. With
                    // rewards of 100 and 150 that gives 250, then 150 from stage 3 to 20, then 0.
                    // Each mission needs at least one reward, and the second case needs at least
                    // two missions.
                    return _model.Missions.Select(m => m.Rewards[0].Count).Sum();
                }
                if (_stageNum < SECOND_BATTLE_FINISH_STAGE)
                {
                    return _model.Missions[1].Rewards[0].Count;
                }
            }
            return 0;
        }

        private bool canShowTutorial()
        {
            GameObject go = GameObject.Find("GameManager");
            if (go != null)
            {
                GameManager gm = go.GetComponent<GameManager>();
                return gm.ShowTutorial;
            }
            return false;
        }

        private void load()
        {
            // Progress lives in two PlayerPrefs keys; a missing key reads as unfinished at stage
            // 0.
            _tutorialFinished = PlayerPrefs.GetInt("TutorialFinished", 0) == 1;
            _stageNum = PlayerPrefs.GetInt("StageNum", 0);

            if (!_tutorialFinished)
            {
                createTutorial();
            }
        }

        private void save()
        {
            PlayerPrefs.SetInt("TutorialFinished", _tutorialFinished ? 1 : 0);
            // A fresh start's reset saves before the model is loaded, at stage 0.
            PlayerPrefs.SetInt("StageNum", _model != null ? getCheckpoint(_stageNum) : _stageNum);
            PlayerPrefs.Save();
        }

        private void createTutorial()
        {
            FactoryDescriptionBuilder builder = FactoryDescriptionBuilder
        .Object(EFactoryType.UI)
        .Prefab("TutorialCanvas")
        .AtPosition(Vector3.zero);
            // If no object named Tutorial exists after the prefab is created, no model is loaded
            // and the service behaves as if no tutorial runs.
            _objectFactory.Create(builder.Build());

            GameObject go = GameObject.Find("Tutorial");
            if (go != null)
            {
                _model = loadTutorial();
                _tutorial = go.GetComponent<TutorialBehaviour>();
                // The overlay starts at the saved stage, which is a checkpoint start rather than
                // the exact stage last reached.
                _tutorial.SetModel(_model, _stageNum);
                Showing = true;
            }
        }

        private bool handleTutorialStatusEvent(TutorialStatusEvent e)
        {
            switch (e.Status)
            {
                case ETutorialStatus.NextStage:
                    _yandexMetricaAdapter.AddEvent("Tutorial", new Dictionary<string, object>
          {
            { "Stage", e.StageNum }
          });

                    // The game goes on from the stage reached; save rewinds the saved stage to the
                    // start of its checkpoint block, so a restart resumes from that block. A skip
                    // replaces this with the next stage.
                    _stageNum = e.StageNum;
                    if (e.Skip)
                    {
                        _stageNum = getStageNumAfterSkip(e.StageNum);
                    }
                    break;
                case ETutorialStatus.Finish:
                    // Finishing destroys the overlay, after which every gate opens.
                    _tutorialFinished = true;
                    Showing = false;
                    if (_tutorial != null)
                    {
                        UnityEngine.Object.Destroy(_tutorial.gameObject);
                        _tutorial = null;
                    }
                    break;
            }
            // Progress is saved for every status, including ones with no case here.
            save();
            return true;
        }

        /// <summary>
        /// Finds the stage a restart should resume from: the latest Start marker at or before
        /// stageNum, unless a Finish marker closed that block first. With Start at stage 4 and
        /// Finish at 7, stages 4 to 7 map to 4 and stage 8 maps to 8. A stage past the last one is
        /// returned unchanged.
        /// </summary>
        private int getCheckpoint(int stageNum)
        {
            int checkpointStage = -1;
            for (int i = 0; i < _model.Stages.Count; i++)
            {
                TutorialStageModel stage = _model.Stages[i];
                if (stage.Checkpoint == ETutorialCheckpointType.Start)
                {
                    checkpointStage = i;
                }

                if (i == stageNum)
                {
                    return checkpointStage != -1 ? checkpointStage : stageNum;
                }

                // The reset comes after the stageNum check, so the Finish stage itself still
                // belongs to its block.
                if (stage.Checkpoint == ETutorialCheckpointType.Finish)
                {
                    checkpointStage = -1;
                }
            }
            return stageNum;
        }

        private int getStageNumAfterSkip(int stageNum)
        {
            int stageNumAfterSkip = stageNum + 1;
            // Skipping never goes past the last stage: with 10 stages, skipping at stage 9 stays
            // at 9.
            return stageNumAfterSkip < _model.Stages.Count ? stageNumAfterSkip : stageNum;
        }

        private TutorialModel loadTutorial()
        {
            TextAsset json = Resources.Load<TextAsset>("Balance/Tutorial");
            return JsonConvert.DeserializeObject<TutorialModel>(json.text);
        }

        private void checkFreshTutorial()
        {
            GameObject go = GameObject.Find("GameManager");
            if (go != null)
            {
                GameManager gm = go.GetComponent<GameManager>();
                if (gm.FreshTutorial)
                {
                    clear();
                }
            }
        }

        /// <summary>
        /// Resets progress to unfinished at stage 0 and saves it at once.
        /// </summary>
        private void clear()
        {
            _tutorialFinished = false;
            _stageNum = 0;
            save();
        }
    }
}
