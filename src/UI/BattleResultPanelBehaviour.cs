/*
 * Shows the end-of-battle result panel. A UiEndBattleEvent is stored, and its rewards come either
 * from a tutorial mission or from the backend's FinishBattle callback. Once rewards arrive,
 * resource rewards are added to the player's properties and announced through
 * UIMainResourcesChangeEvent, and the finishBattle coroutine plays the panel animation: fade-in,
 * flag slide, stats, reward glow, then a blinking button glow. The back button ends the animation
 * at any stage, turns EnablePtz back on, sends the camera to town and hides the panel. _animation
 * and _stopCoroutine coordinate the button with the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class BattleResultPanelBehaviour : MonoBehaviour
    {
        public GameObject All;
        public Sprite WinFlag;
        public Sprite LoseFlag;
        public Image ButtonGlow;
        public Image Back;
        public Image BackLight;
        public Image FlagImage;
        public Text FlagText;
        public Transform[] Rewards;
        public Transform MissionLevelTransform;
        public Transform OtherTransform;

        /// <summary>
        /// Local position where the flag comes to rest. finishBattle first places the flag at x =
        /// 1000 and then lerps it here, so its y also moves to 35.
        /// </summary>
        private readonly Vector3 FLAG_TARGET = new Vector3(72f, 35f, 0f);
        /// <summary>
        /// Horizontal distance between neighbouring reward slots. Slots are indexed up to the
        /// number of rewards with a non-empty Type, so Rewards needs at least that many entries.
        /// </summary>
        private const float REWARDS_INDENT = 185f;

        private SubscriptionHolder _subscriptions;
        private IBackendClient _backendClient;
        private EventService _eventService;
        private SpriteCache _spriteCache;
        private GameModelService _gameModelService;
        private CameraService _cameraService;
        private TutorialService _tutorialService;
        private SoundManager _soundManager;
        /// <summary>
        /// _animation is true from the start of finishBattle until its final blink loop.
        /// _stopCoroutine is the flag that lets that blink loop end itself, because by then
        /// _animation is already false.
        /// </summary>
        private bool _animation;
        private bool _stopCoroutine;
        /// <summary>
        /// Kept from handleBattleEnd because the coroutine starts only after rewards arrive, and it
        /// reads Won, Level, Waves, Killed and Wounded from this stored event.
        /// </summary>
        private UiEndBattleEvent _rememberLastEvent;
        private Transform _flagTransform;
        private GameObject _winPanel;
        private GameObject _loosePanel;
        private IEnumerator _mainCoroutine;

        [Inject]
        public void Inject(SoundManager soundManager, EventService eventService, IBackendClient backendClient, SpriteCache spriteCache, GameModelService gameModelService, CameraService cameraService, TutorialService tutorialService)
        {
            _soundManager = soundManager;
            _spriteCache = spriteCache;
            _eventService = eventService;
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<UiEndBattleEvent>(handleBattleEnd);
            _backendClient = backendClient;
            _gameModelService = gameModelService;
            _cameraService = cameraService;
            _tutorialService = tutorialService;
        }

        public void Awake()
        {
            // finishBattle moves the flag through this cached transform, so Awake must run before
            // any result is shown.
            _flagTransform = FlagImage.transform;
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }

        /// <summary>
        /// During the main animation the coroutine is stopped outright. In the blink phase, or when
        /// no coroutine is running, only the flag is set and the blink loop exits on its next
        /// frame. In both cases the panel closes and UiMenuClosedEvent is sent.
        /// </summary>
        public void HandleBackButtonClick()
        {
            if (_animation)
            {
                StopCoroutine(_mainCoroutine);
            }
            else
            {
                _stopCoroutine = true;
            }
            close();
            _eventService.SendMessage(new UiMenuClosedEvent());
        }

        private void rewardsCallback(string error, List<Reward> rewards)
        {
            // A backend error skips the reward grant and the animation entirely and closes the
            // panel as if the back button had been pressed.
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError("REWARDS ERROR: " + error);
                HandleBackButtonClick();
                return;
            }
            saveReward(rewards);
            // The enumerator is stored so HandleBackButtonClick can stop this exact run. EnablePtz
            // stays off until close() turns it on again.
            _mainCoroutine = finishBattle(rewards);
            _cameraService.EnablePtz = false;
            StartCoroutine(_mainCoroutine);
        }

        private void saveReward(List<Reward> rewards)
        {
            // A null list grants nothing. Only the Types "Money", "Food" and "Scroll" add their
            // Count to the player properties. Each such reward sends its own
            // UIMainResourcesChangeEvent carrying just the new total for that resource.
            if (rewards == null)
            {
                return;
            }
            PlayerPropertiesModel properties = _gameModelService.PlayerModel.Properties;
            foreach (var reward in rewards)
            {
                switch (reward.Type)
                {
                    case "Money":
                        properties.Gold += reward.Count;
                        _eventService.SendMessage(new UIMainResourcesChangeEvent(gold: properties.Gold));
                        break;
                    case "Food":
                        properties.Food += reward.Count;
                        _eventService.SendMessage(new UIMainResourcesChangeEvent(food: properties.Food));
                        break;
                    case "Scroll":
                        properties.Scrolls += reward.Count;
                        _eventService.SendMessage(new UIMainResourcesChangeEvent(scrolls: properties.Scrolls));
                        break;
                }
            }
        }

        private bool handleBattleEnd(UiEndBattleEvent e)
        {
            _rememberLastEvent = e;
            if (_tutorialService.Showing)
            {
                // While a tutorial is showing, a mission known to the tutorial service supplies
                // its rewards directly. The callback then runs synchronously with no error, and
                // the backend is never called.
                Mission tutorialMission = _tutorialService.GetMission(e.Id);
                if (tutorialMission != null)
                {
                    rewardsCallback(null, tutorialMission.Rewards);
                }
                else
                {
                    _backendClient.FinishBattle(rewardsCallback, e.Won, e.Id, e.Power);
                }
            }
            else
            {
                _backendClient.FinishBattle(rewardsCallback, e.Won, e.Id, e.Power);
            }
            return true;
        }

        private void close()
        {
            _cameraService.GoToTown();
            _cameraService.EnablePtz = true;
            All.SetActive(false);
            // Every slot is hidden, not just the ones used last time, so the next result activates
            // only as many slots as it has rewards.
            for (var i = 0; i < Rewards.Length; i++)
            {
                Rewards[i].gameObject.SetActive(false);
            }
        }

        private IEnumerator finishBattle(List<Reward> rewards)
        {
            _animation = true;
            _stopCoroutine = false;
            _eventService.SendMessage(new UiMenuOpenedEvent(showResourcesBar: false));

            // WaitForSeconds runs on scaled time, so this 1.2-second delay depends on
            // Time.timeScale.
            yield return new WaitForSeconds(1.2f);
            if (_rememberLastEvent.Won)
            {
                FlagImage.sprite = WinFlag;
                FlagText.text = "Победа";
            }
            else
            {
                FlagImage.sprite = LoseFlag;
                FlagText.text = "Поражение";
            }
            // The flag is moved to x = 1000 with its y kept; this is the start point of the slide
            // toward FLAG_TARGET.
            _flagTransform.localPosition = new Vector3(1000f, _flagTransform.localPosition.y, 0f);
            Image levelImage = MissionLevelTransform.GetComponent<Image>();
            Text levelText = MissionLevelTransform.GetComponentInChildren<Text>();
            // Everything is set to zero alpha before All is activated, so nothing appears at full
            // opacity on the first frame. Images under OtherTransform are also tinted white, while
            // texts keep their own RGB.
            levelImage.color = new Color(1f, 1f, 1f, 0f);
            ButtonGlow.color = new Color(1f, 1f, 1f, 0f);
            Color rememberColor = levelText.color;
            rememberColor.a = 0f;
            levelText.color = rememberColor;
            rememberColor = Back.color;
            rememberColor.a = 0f;
            Back.color = rememberColor;
            rememberColor = BackLight.color;
            rememberColor.a = 0f;
            BackLight.color = rememberColor;

            List<Image> otherImages = new List<Image>();
            List<Text> otherTexts = new List<Text>();
            foreach (Image image in OtherTransform.GetComponentsInChildren<Image>())
            {
                image.color = new Color(1f, 1f, 1f, 0f);
                otherImages.Add(image);
            }
            foreach (Text text in OtherTransform.GetComponentsInChildren<Text>())
            {
                rememberColor = text.color;
                rememberColor.a = 0f;
                text.color = rememberColor;
                otherTexts.Add(text);
            }

            yield return null;
            int count = 0;
            // Rewards with an empty Type are removed from the passed list in place. After a
            // removal, i is decremented because the next item has shifted into index i. Example:
            // for types ["Money", "", "Food"], count ends at 2 and the list holds Money and Food.
            for (var i = 0; i < rewards.Count; i++)
            {
                if (!String.IsNullOrEmpty(rewards[i].Type))
                {
                    count++;
                }
                else
                {
                    rewards.Remove(rewards[i]);
                    i--;
                }
            }
            // Centres the row of slots on x = 0. For 3 rewards the left edge is -(2) * 185 / 2 =
            // -185, giving slots at -185, 0 and 185. For 2 rewards the slots sit at -92.5 and
            // 92.5.
            float leftPosition = -(count - 1) * REWARDS_INDENT / 2f;
            for (var i = 0; i < count; i++)
            {
                Rewards[i].localPosition = new Vector3(leftPosition + REWARDS_INDENT * i, 0f, 0f);
                Rewards[i].localScale = new Vector3(0f, 0f, 1f);
                Rewards[i].GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
                Rewards[i].gameObject.SetActive(true);
            }
            yield return null;
            All.SetActive(true);
            float progress = 0f;
            float speed = 1f;
            // Back fades in at about one alpha unit per second and stops once past 0.72, so its
            // final alpha is just over 0.72.
            while (progress < 0.72f)
            {
                progress += Time.deltaTime;
                rememberColor = Back.color;
                rememberColor.a = progress;
                Back.color = rememberColor;
                yield return null;
            }
            if (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    // The icon path is built from the Type, for example "Food" gives
                    // "RewardIcons/Icon_Food". Only the three resource types show a count; for
                    // other types the text is disabled and just the icon remains.
                    Rewards[i].Find("icon").GetComponent<Image>().sprite = _spriteCache.GetSprite("RewardIcons/Icon_" + rewards[i].Type);
                    if (rewards[i].Type == "Money" || rewards[i].Type == "Scroll" || rewards[i].Type == "Food")
                    {
                        Rewards[i].GetComponentInChildren<Text>().enabled = true;
                        Rewards[i].GetComponentInChildren<Text>().text = rewards[i].Count.ToString();
                    }
                    else
                    {
                        Rewards[i].GetComponentInChildren<Text>().enabled = false;
                    }
                }
            }
            yield return null;
            Vector3 startPosition = _flagTransform.localPosition;
            Vector3 targetPosition = FLAG_TARGET;
            progress = 0f;
            speed = 1f;
            // progress advances twice per frame, so this loop lasts about half a second. Reward
            // slots scale with the value after the first step and the flag with the value after
            // the second; Vector3.Lerp clamps, so the flag ends exactly on FLAG_TARGET.
            while (progress < 1f)
            {
                progress += Time.deltaTime * speed;
                for (var i = 0; i < count; i++)
                {
                    Rewards[i].localScale = new Vector3(progress, progress, 1f);
                }
                progress += Time.deltaTime * speed;
                _flagTransform.localPosition = Vector3.Lerp(startPosition, targetPosition, progress);
                yield return null;
            }
            _soundManager.SoundPlayByType("Flag");
            levelText.text = _rememberLastEvent.Level.ToString();
            foreach (Text text in otherTexts)
            {
                // Texts are matched by GameObject name. Any other text under OtherTransform keeps
                // its content and is only faded in.
                switch (text.name)
                {
                    case "waves":
                        text.text = _rememberLastEvent.Waves.ToString();
                        break;
                    case "kills":
                        text.text = _rememberLastEvent.Killed.ToString();
                        break;
                    case "wounded":
                        text.text = _rememberLastEvent.Wounded.ToString();
                        break;
                }
            }
            List<Image> rewardGlow = new List<Image>();
            for (var i = 0; i < count; i++)
            {
                rewardGlow.Add(Rewards[i].GetComponent<Image>());
            }
            yield return null;
            progress = 0f;
            speed = 1f;
            // Each iteration adds one frame's deltaTime but yields twice, so this fade takes about
            // two seconds. BackLight stops at about one third alpha.
            while (progress < 1f)
            {
                progress += Time.deltaTime * speed;
                BackLight.color = new Color(1f, 1f, 1f, progress / 3f);
                foreach (Image image in rewardGlow)
                {
                    image.color = new Color(1f, 1f, 1f, progress);
                }
                foreach (Image image in otherImages)
                {
                    image.color = new Color(1f, 1f, 1f, progress);
                }
                foreach (Text text in otherTexts)
                {
                    rememberColor = text.color;
                    rememberColor.a = progress;
                    text.color = rememberColor;
                }
                levelImage.color = new Color(1f, 1f, 1f, progress);
                rememberColor = levelText.color;
                rememberColor.a = progress;
                levelText.color = rememberColor;
                yield return null;
                yield return null;
            }
            progress = 1f;
            speed = 0.4f;
            // At speed 0.4 the reward glow fades from 1 to 0 over about 2.5 seconds.
            while (progress > 0f)
            {
                progress -= Time.deltaTime * speed;
                foreach (Image image in rewardGlow)
                {
                    image.color = new Color(1f, 1f, 1f, progress);
                }
                yield return null;
            }
            progress = 0f;
            speed = 1f;
            _animation = false;
            int blinkCount = 10;
            bool direction = true;
            // Runs up to 10 cycles of ButtonGlow going 0 → 1 → 0, each about two seconds long.
            // blinkCount drops only at the bottom of a cycle. The loop stops early once
            // HandleBackButtonClick sets _stopCoroutine.
            while (!_stopCoroutine && blinkCount > 0)
            {
                if (direction)
                {
                    progress += Time.deltaTime;
                    ButtonGlow.color = new Color(1f, 1f, 1f, progress);
                    if (progress >= 1f)
                    {
                        progress = 1f;
                        direction = false;
                    }
                }
                else
                {
                    progress -= Time.deltaTime;
                    ButtonGlow.color = new Color(1f, 1f, 1f, progress);
                    if (progress <= 0f)
                    {
                        progress = 0f;
                        direction = true;
                        blinkCount--;
                    }
                }
                 yield return null;
            }
            yield break;
        }
    }
}
