/*
 * A MonoBehaviour that adds a pool of ten effect AudioSources and two music sources to its own
 * GameObject: a main theme and a background track. Battle-state and player-load events switch
 * between a town setup and a battle setup. Each switch only queues clip names and starts a
 * fade-down. Update then runs the fade: music volume falls to zero, the queued clips start, and
 * the volume climbs back to its cap; in town it also restarts the background track after a random
 * pause. Clips load from Resources under "Sound/" and are cached by name. The audible volume is
 * always a base volume times the user's setting.
 */
using System.Security.Cryptography;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using System.Timers;
using UnityEngine;
using System;
using Zenject;
using System.Collections.Generic;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;

namespace Assets.Scripts.Managers
{
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// Effect pool; SoundPlayByType takes the first idle source, so at most MAX_AUDIO_SOURCES
        /// effects overlap.
        /// </summary>
        private AudioSource[] _audioSources;
        private AudioSource _audioSourceMusic;
        /// <summary>
        /// In town this source carries the ballad between pauses; in battle its clip is set to
        /// null.
        /// </summary>
        private AudioSource _audioSourceMusicRandomFon;
        private readonly int MAX_AUDIO_SOURCES = 10;

        /// <summary>
        /// Shared fade level of both music sources before the user setting is applied; Update keeps
        /// it between 0 and MAX_MUSIC_VOLUME.
        /// </summary>
        private float _musicVolume;
        private readonly float MAX_MUSIC_VOLUME = 0.2f;
        private float _musicVolumeTranslate;
        /// <summary>
        /// Down lowers the volume and then swaps clips, Up raises it back, and None holds it
        /// steady.
        /// </summary>
        private EMusicTranslate _currentMusicTranslate;

        /// <summary>
        /// Clip names waiting for the swap at the bottom of the next fade-down.
        /// </summary>
        private string _mainThemeToPlay;
        private string _fonThemeToPlay;

        private EMusicSetup _currentSetup;


        private readonly float MAX_SOUND_VOLUME = 0.2f;
        private float _soundVolume = 0.2f;
        /// <summary>
        /// Effect volume is _soundVolume times this value, e.g. 0.2 × 0.5 = 0.1.
        /// </summary>
        private float _soundSettingValue = 1.0f;
        private float _musicSettingValue = 1.0f;

        /// <summary>
        /// Seconds left before the town background track restarts; 0 means no restart is pending.
        /// </summary>
        private float _fonMusicTimer;

        private EventService _eventService;
        private SubscriptionHolder _subscriptons;

        /// <summary>
        /// Keyed by the name passed in, so each clip is loaded from Resources once. A failed load
        /// is not cached and is tried again on the next request.
        /// </summary>
        private Dictionary<string, AudioClip> _soundCache = new Dictionary<string, AudioClip>();
        private Dictionary<string, AudioClip> _musicCache = new Dictionary<string, AudioClip>();

        /// <summary>
        /// May run before Start; the handlers only call SetMusicSetup, which sets fields that
        /// Update reads later.
        /// </summary>
        [Inject]
        public void Inject(EventService eventService)
        {
            _eventService = eventService;
            _subscriptons = new SubscriptionHolder(eventService);
            _subscriptons.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
            _subscriptons.Subscribe<LoadedPlayerModelEvent>(handleLoadedPlayerModel);
        }

        /// <summary>
        /// Start runs before the first Update, so the sources exist when Update first reads them.
        /// </summary>
        private void Start()
        {
            initSources();
        }

        public void Update()
        {
            if (_currentSetup == EMusicSetup.Town)
            {
                // When the background clip's position reaches its length, a pause of 3 to 11
                // seconds is drawn and the position is rewound.
                if (_audioSourceMusicRandomFon.clip != null && _audioSourceMusicRandomFon.time >= _audioSourceMusicRandomFon.clip.length)
                {
                    _fonMusicTimer = UnityEngine.Random.Range(3f, 11f);
                    _audioSourceMusicRandomFon.time = 0;
                }
                else
                {
                    if (_fonMusicTimer > 0)
                    {
                        _fonMusicTimer -= Time.deltaTime;
                        // The restart fires at 1 s rather than 0, so the real pause is about a
                        // second shorter than drawn, e.g. 5 s drawn gives roughly 4 s.
                        if (_fonMusicTimer <= 1f)
                        {
                            _fonMusicTimer = 0;
                            _audioSourceMusicRandomFon.Play();
                        }
                    }
                }
            }
            else if (_currentSetup == EMusicSetup.Battle)
            {
                // Three seconds before the battle theme ends, a new random theme is queued with a
                // fade-down. The Down check keeps this from firing again on every frame of that
                // fade.
                if (_audioSourceMusic.isPlaying && _currentMusicTranslate != EMusicTranslate.Down && _audioSourceMusic.time >= _audioSourceMusic.clip.length - 3f)
                {
                    _currentMusicTranslate = EMusicTranslate.Down;
                    _mainThemeToPlay = getRandomBattleMusic();
                    _fonThemeToPlay = null;
                }
            }

            if (_currentMusicTranslate != EMusicTranslate.None)
            {
                if (_currentMusicTranslate == EMusicTranslate.Down)
                {
                    // Fades move at 1/5 per second, so falling from 0.2 to 0 takes about one
                    // second, and rising back takes another.
                    _musicVolume -= Time.deltaTime / 5f;
                    if (_musicVolume <= 0)
                    {
                        _musicVolume = 0;
                        _currentMusicTranslate = EMusicTranslate.Up;
                        // Both sources swap at the bottom of the fade; a null name, as for the
                        // background in battle, just clears that source's clip.
                        musicPlayByType(_audioSourceMusic, _mainThemeToPlay, "", true);
                        musicPlayByType(_audioSourceMusicRandomFon, _fonThemeToPlay, "", false);
                    }
                    // The volume is pushed to the sources on every frame of the fade, with the
                    // user setting applied.
                    checkoutOptions(false, true);
                }
                else
                {
                    _musicVolume += Time.deltaTime / 5f;
                    if (_musicVolume >= MAX_MUSIC_VOLUME)
                    {
                        _currentMusicTranslate = EMusicTranslate.None;
                        _musicVolume = MAX_MUSIC_VOLUME;
                    }
                    checkoutOptions(false, true);
                }
            }
        }

        /// <summary>
        /// Sound setting first, music setting second.
        /// </summary>
        public float[] GetSettingsValues()
        {
            return new float[] { _soundSettingValue, _musicSettingValue };
        }

        /// <summary>
        /// The settings are multipliers on the base volumes and take effect at once.
        /// </summary>
        public void SetSoundSettingValue(float value)
        {
            _soundSettingValue = value;
            checkoutOptions(true, false);
        }

        public void SetMusicSettingValue(float value)
        {
            _musicSettingValue = value;
            checkoutOptions(false, true);
        }

        /// <summary>
        /// Town music starts only when the load reports no error; the handler returns true in every
        /// case.
        /// </summary>
        bool handleLoadedPlayerModel(LoadedPlayerModelEvent e)
        {
            if (string.IsNullOrEmpty(e.Error))
            {
                SetMusicSetup(EMusicSetup.Town);
            }
            return true;
        }

        /// <summary>
        /// Only Started selects battle music; every other state goes back to town.
        /// </summary>
        private bool handleBattleStateChange(BattleStateChangeEvent e)
        {
            switch (e.State)
            {
                case EBattleState.Started:
                    {
                        SetMusicSetup(EMusicSetup.Battle);
                    }
                    break;
                default:
                    {
                        SetMusicSetup(EMusicSetup.Town);
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Both music sources get the same volume; the music branch waits until initSources has
        /// created them.
        /// </summary>
        void checkoutOptions(bool sound = true, bool music = true)
        {
            if (sound)
            {
                for (int i = 0; i < MAX_AUDIO_SOURCES; i++)
                {
                    if (_audioSources[i] != null)
                    {
                        _audioSources[i].volume = _soundVolume * _soundSettingValue;
                    }
                }
            }
            if (music)
            {
                if (_audioSourceMusic != null)
                {
                    _audioSourceMusic.volume = _musicVolume * _musicSettingValue;
                    _audioSourceMusicRandomFon.volume = _musicVolume * _musicSettingValue;
                }
            }
        }

        /// <summary>
        /// The folder is placed between "Sound/" and the name, e.g. folder "" with
        /// "Music/Music_Tavern" loads Sound/Music/Music_Tavern. The cache key ignores the folder.
        /// </summary>
        void musicPlayByType(AudioSource source, string type, string folder, bool loop = false)
        {
            if (string.IsNullOrEmpty(type))
            {
                source.clip = null;
                return;
            }

            if (_musicCache.ContainsKey(type))
            {
                source.clip = _musicCache[type];
            }
            else
            {
                AudioClip music = Resources.Load<AudioClip>("Sound/" + folder + type);
                if (music != null)
                {
                    _musicCache.Add(type, music);
                    source.clip = music;
                }
                else
                {
                    Debug.Log("Music not found " + type);
                }
            }

            source.loop = loop;
            source.time = 0;
            source.Play();
        }

        /// <summary>
        /// Changes no audio directly: it queues the tracks and starts a fade-down that Update
        /// carries out. Calling it again during a fade replaces the queue. Town pairs Ambient_Night
        /// as the main theme with Music_Ballad as the background.
        /// </summary>
        public void SetMusicSetup(EMusicSetup newSetup)
        {
            _currentSetup = newSetup;
            if (_currentSetup == EMusicSetup.Battle)
            {
                _mainThemeToPlay = getRandomBattleMusic();
                _fonThemeToPlay = null;
                _currentMusicTranslate = EMusicTranslate.Down;
            }
            else if (_currentSetup == EMusicSetup.Town)
            {
                _mainThemeToPlay = "Ambient_Night";
                _fonThemeToPlay = "Music_Ballad";
                _currentMusicTranslate = EMusicTranslate.Down;
            }
        }

        /// <summary>
        /// Also cancels a pending background restart. Fade state is left as it is, so a fade
        /// already running still swaps and starts clips later.
        /// </summary>
        public void StopAll()
        {
            for (int i = 0; i < MAX_AUDIO_SOURCES; i++)
            {
                _audioSources[i].Stop();
            }
            _audioSourceMusic.Stop();
            _audioSourceMusicRandomFon.Stop();
            _fonMusicTimer = 0;
        }

        /// <summary>
        /// A sound counts as a repeat if the same clip started on any pool source within the last
        /// 0.3 s, so rapid triggers collapse into one.
        /// </summary>
        bool checkSoundDouble(string type)
        {
            bool res = false;
            for (int i = 0; i < MAX_AUDIO_SOURCES; i++)
            {
                if (_audioSources[i].isPlaying && _audioSources[i].clip.name == type && _audioSources[i].time <= 0.3f)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Random aliases are resolved first so the repeat check sees the concrete name. If all ten
        /// sources are busy, the sound is dropped.
        /// </summary>
        public void SoundPlayByType(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return;
            }
            type = getCurrentType(type);
            if (checkSoundDouble(type))
            {
                return;
            }
            for (int i = 0; i < MAX_AUDIO_SOURCES; i++)
            {
                if (!_audioSources[i].isPlaying)
                {
                    playSound(_audioSources[i], type);
                    break;
                }
            }
        }

        /// <summary>
        /// Rounding Range(1, 4) gives bow_1 to bow_4; 1 and 4 each cover half-width intervals, so
        /// they come up half as often as 2 and 3. Hurt gives hurt_1 to hurt_3, with 2 the most
        /// likely.
        /// </summary>
        string getCurrentType(string type)
        {
            if (type == "Random_Bow")
            {
                type = "bow_" + Mathf.Round(UnityEngine.Random.Range(1f, 4f)).ToString();
            }
            else if (type == "Random_Hurt")
            {
                type = "hurt_" + Mathf.Round(UnityEngine.Random.Range(1f, 3f)).ToString();
            }
            return type;
        }

        /// <summary>
        /// Even odds for either theme. The names include the Music/ subfolder because
        /// musicPlayByType is called with an empty folder.
        /// </summary>
        string getRandomBattleMusic()
        {
            string name = string.Empty;

            if (UnityEngine.Random.Range(0f, 100f) < 50f)
            {
                name = "Music/Music_Acoustic Adventure";
            }
            else
            {
                name = "Music/Music_Tavern";
            }
            return name;
        }

        /// <summary>
        /// Uses the same cache scheme as music; effects never loop.
        /// </summary>
        void playSound(AudioSource source, string type)
        {
            if (_soundCache.ContainsKey(type))
            {
                source.clip = _soundCache[type];
            }
            else
            {
                AudioClip clip = Resources.Load<AudioClip>("Sound/" + type);
                if (clip != null)
                {
                    _soundCache.Add(type, clip);
                    source.clip = clip;
                }
            }
            source.loop = false;
            source.time = 0;
            source.Play();
        }

        /// <summary>
        /// The music sources start at volume 0, since _musicVolume begins at zero, so nothing is
        /// heard until a fade raises it. musicPlayByType later sets loop on every call.
        /// </summary>
        void initSources()
        {
            _audioSources = new AudioSource[MAX_AUDIO_SOURCES];
            for (int i = 0; i < MAX_AUDIO_SOURCES; i++)
            {
                _audioSources[i] = gameObject.AddComponent<AudioSource>();
            }
            _audioSourceMusic = gameObject.AddComponent<AudioSource>();
            _audioSourceMusic.loop = true;
            _audioSourceMusicRandomFon = gameObject.AddComponent<AudioSource>();
            _audioSourceMusicRandomFon.loop = true;
            checkoutOptions(true, true);
        }
    }
}
