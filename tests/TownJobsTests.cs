using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Models;
using Assets.Scripts.Pathfinding;
using Example;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The town, the missions map, the settings, the texts, analytics and sound, driven as a player
    /// would through the example's commands and the engine stand-in's input.
    /// </summary>
    public class TownJobsTests : IDisposable
    {
        private const string Map = "Canvas/MissionsMap/Map";
        private const string Mission = Map + "/Objects/MissionTemplate(Clone) ";
        private Host _host;

        public TownJobsTests()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "town-" + Guid.NewGuid());
        }

        public void Dispose()
        {
            _host?.Dispose();
            Application.persistentDataPath = null;
            Resources.Root = null;
        }

        /// <summary>Starts the game (a second call is a second start on the same player prefs) and runs its first 3 s.</summary>
        private void start(bool server = false, bool tutorial = false)
        {
            _host?.Dispose();
            _host = new Host(server, tutorial, false);
            run("frames 150");
        }

        private void run(string command)
        {
            Assert.True(_host.Run(command), command);
        }

        private static Camera camera
        {
            get { return Camera.main; }
        }

        private static string text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        /// <summary>A copy of the game's Resources under the test's data folder, for a test to change before it points Resources.Root at it.</summary>
        internal static string copyOfResources()
        {
            var resources = Path.Combine(Application.persistentDataPath, "Resources");
            foreach (var file in Directory.EnumerateFiles(Resources.Root, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(resources, Path.GetRelativePath(Resources.Root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return resources;
        }

        /// <summary>One frame with these fingers on the screen.</summary>
        private void touch(params Touch[] fingers)
        {
            foreach (var finger in fingers)
                Input.QueueTouch(finger);
            run("frames 1");
        }

        private static Touch finger(int id, float x, TouchPhase phase, float dx = 0)
        {
            return new Touch { fingerId = id, position = new Vector2(x, 360), deltaPosition = new Vector2(dx, 0), phase = phase };
        }

        /// <summary>A finger dragged along the screen's middle in 50 px steps, then lifted; the camera follows in the next frame.</summary>
        private void drag(float from, float to)
        {
            touch(finger(0, from, TouchPhase.Began));
            var steps = (int)Math.Ceiling(Math.Abs(to - from) / 50);
            for (var i = 1; i <= steps; i++)
                touch(finger(0, from + (to - from) * i / steps, TouchPhase.Moved));
            touch(finger(0, to, TouchPhase.Ended));
            run("frames 1");
        }

        [Fact]
        public void ADragPansTheTownCameraWithinTheTownAndTheWheelAndTwoFingersZoomIt()
        {
            start();
            Assert.Equal(new Vector3(1150, 300, -10), camera.transform.position);
            Assert.Equal(300, camera.orthographicSize);

            // 600 px to the left at 600 world units per 720 px moves the view 500 to the right
            drag(1000, 400);
            Assert.Equal(1650, camera.transform.position.x, 1);
            // a touch that moves 10 px or less is a tap, not a drag
            drag(400, 392);
            Assert.Equal(1650, camera.transform.position.x, 1);
            // the view stops at the town's right edge (2900) less half its width
            drag(1200, 100);
            Assert.Equal(2900 - 300 * 1280f / 720, camera.transform.position.x, 1);
            Assert.Equal(300, camera.transform.position.y);

            // while a window is open a drag leaves the camera where it is
            run("click Canvas/MainUi/SettingsButton");
            drag(200, 1000);
            Assert.Equal(2900 - 300 * 1280f / 720, camera.transform.position.x, 1);
            run("key escape");
            drag(200, 1000);
            Assert.Equal(2900 - 300 * 1280f / 720 - 800 * 600f / 720, camera.transform.position.x, 1);

            // the wheel down zooms in by 1.6, up zooms out, no further than the town's height
            run("scroll -1");
            Assert.Equal(187.5f, camera.orthographicSize);
            run("scroll 1");
            Assert.Equal(300, camera.orthographicSize);
            run("scroll 1");
            Assert.Equal(300, camera.orthographicSize);

            // two fingers spread from 100 px apart to 200 halve the size
            touch(finger(0, 600, TouchPhase.Began), finger(1, 700, TouchPhase.Began));
            touch(finger(0, 550, TouchPhase.Moved, -50), finger(1, 750, TouchPhase.Moved, 50));
            touch(finger(0, 550, TouchPhase.Ended), finger(1, 750, TouchPhase.Ended));
            run("frames 1");
            Assert.Equal(150, camera.orthographicSize);

            // one finger of two lifted and the other moved on: no drag began, so the camera stays
            var position = camera.transform.position;
            touch(finger(0, 600, TouchPhase.Began), finger(1, 700, TouchPhase.Began));
            touch(finger(0, 600, TouchPhase.Ended), finger(1, 700, TouchPhase.Moved));
            touch(finger(1, 1000, TouchPhase.Moved, 300));
            touch(finger(1, 1000, TouchPhase.Ended));
            run("frames 1");
            Assert.Equal(position, camera.transform.position);
        }

        [Fact]
        public void TappingTheTowerCampAndBarracksOpensTheirWindowsAndTheBackKeyClosesThem()
        {
            start();
            drag(1000, 400);
            var windows = new Dictionary<string, string> { { "TowerButton", "Menu(Clone)" }, { "Camp", "Shop(Clone)" }, { "Barracks", "Roster(Clone)" } };
            foreach (var pair in windows)
            {
                // in sight after the drag
                var point = camera.WorldToScreenPoint(GameObject.Find(pair.Key).transform.position);
                Assert.InRange(point.x, 0, Screen.width);
                Assert.InRange(point.y, 0, Screen.height);

                run("tap " + pair.Key);
                run("frames 2");
                Assert.NotNull(GameObject.Find("Canvas/" + pair.Value));
                Assert.Equal(0, Time.timeScale);

                run("key escape");
                Assert.Null(GameObject.Find("Canvas/" + pair.Value));
                Assert.Equal(1, Time.timeScale);
            }

            // the barracks opened the roster to look at the heroes, not to pick one
            run("tap Barracks");
            run("frames 2");
            Assert.Equal("Казарма: герои", text("Canvas/Roster(Clone)/Title"));
        }

        [Fact]
        public void TownCharactersWalkTheGroundBetweenTheMarksOfTheirActions()
        {
            start();
            var models = JsonConvert.DeserializeObject<List<TownCharacterModel>>(Resources.Load<TextAsset>("TownModels/C").text);
            var marks = GameObject.Find("Town").GetComponentsInChildren<Transform>().ToDictionary(t => t.name, t => t.position.x);
            var walkers = models.ToDictionary(m => m, m => GameObject.Find(m.Kind + "(Clone)").transform);
            var paths = models.ToDictionary(m => m, m => new List<Vector3>());
            for (var i = 0; i < 3000; i++)
            {
                run("frames 1");
                foreach (var model in models)
                    paths[model].Add(walkers[model].position);
            }

            foreach (var model in models)
            {
                var path = paths[model];
                Assert.All(path, p => Assert.Equal(156, p.y));
                // where the walker turns round, it stands at one of its actions' marks (within a 52-wide grid cell)
                var targets = model.Actions.SelectMany(a => a.ActionSteps).Where(s => s.Target != "").Select(s => marks[s.Target]).ToList();
                var steps = path.Zip(path.Skip(1), (a, b) => b.x - a.x).Select((dx, i) => (dx, x: path[i + 1].x)).Where(s => s.dx != 0).ToList();
                var turns = steps.Zip(steps.Skip(1), (a, b) => (a, b)).Where(p => Math.Sign(p.a.dx) != Math.Sign(p.b.dx)).Select(p => p.a.x).ToList();
                Assert.True(turns.Count > 0, model.Kind + " never turned round");
                Assert.All(turns, x => Assert.Contains(targets, t => Math.Abs(t - x) < GridDimensions.X_SIZE));
            }
        }

        private static List<Transform> missions
        {
            get { return GameObject.Find(Map + "/Objects").GetComponentsInChildren<Transform>().Where(t => t.name == "MissionTemplate(Clone)").ToList(); }
        }

        /// <summary>Starts the game with the test backend's missions as the change leaves them.</summary>
        private void startWithMissions(Action<MissionsData> change)
        {
            var resources = copyOfResources();
            var file = Path.Combine(resources, "TestGameModel", "Missions.json");
            var data = JsonConvert.DeserializeObject<MissionsData>(File.ReadAllText(file));
            change(data);
            File.WriteAllText(file, JsonConvert.SerializeObject(data));
            Resources.Root = resources;
            start();
        }

        private static Mission copy(Mission mission, int id)
        {
            var copy = JsonConvert.DeserializeObject<Mission>(JsonConvert.SerializeObject(mission));
            copy.Id = id;
            return copy;
        }

        [Fact]
        public void TheMapPlacesTheMissionsOnTheGridAndASecondStartPlacesThemWhereTheFirstDid()
        {
            UnityEngine.Random.InitState(1);
            start();
            run("click Canvas/MainUi/MapButton");
            var first = missions.Select(m => m.localPosition).ToList();
            Assert.Equal(new[] { "1", "2", "3" }, missions.Select(m => m.Find("text").GetComponent<Text>().text));
            // cells of the 10×10 grid (100×100 each on the 1000×1000 map), off its border and apart
            Assert.All(first, p => Assert.True(p.x % 100 == 0 && p.y % 100 == 0 && p.x >= 100 && p.x <= 800 && p.y >= 100 && p.y <= 800, p.ToString()));
            Assert.Equal(3, first.Distinct().Count());
            var kept = JsonConvert.DeserializeObject<List<MissionPrefs>>(PlayerPrefs.GetString("Missions"));
            Assert.Equal(first, kept.OrderBy(m => m.Id).Select(m => new Vector3(m.X, m.Y, 0)));

            // another draw of the dice, the same places
            UnityEngine.Random.InitState(2);
            start();
            run("click Canvas/MainUi/MapButton");
            Assert.Equal(first, missions.Select(m => m.localPosition));
        }

        [Fact]
        public void MissionsBeyondTheMapsFreeCellsAreLeftOffIt()
        {
            startWithMissions(data => data.Missions.AddRange(Enumerable.Range(4, 17).Select(id => copy(data.Missions[0], id))));
            run("click Canvas/MainUi/MapButton");
            var kept = JsonConvert.DeserializeObject<List<MissionPrefs>>(PlayerPrefs.GetString("Missions"));
            Assert.InRange(kept.Count, 3, 19);
            Assert.Equal(kept.Select(m => new Vector3(m.X, m.Y, 0)), missions.Select(m => m.localPosition));
        }

        [Fact]
        public void AMissionsInfoShowsWhatItIsAndItsStartBeginsTheBattle()
        {
            start();
            run("click Canvas/MainUi/MapButton");
            // the open map covers the town: a tap on the tower reaches the map, not the tower
            run("tap TowerButton");
            Assert.Null(GameObject.Find("Canvas/Menu(Clone)"));
            run("click " + Mission + 2);
            Assert.Equal("Осада", text(Map + "/Info/Type"));
            // while an info is open the map's own close button is off
            Assert.False(_host.Run("click " + Map + "/CloseButton"));
            Assert.Equal("Враги идут несколькими волнами и ведут с собой таран.", text(Map + "/Info/Description"));
            Assert.Equal("14", text(Map + "/Info/Power"));
            Assert.Equal(new[] { "50", "2" }, new[] { text(Map + "/Info/Reward0Text"), text(Map + "/Info/Reward1Text") });
            Assert.Equal("Осталось боёв:", text(Map + "/Info/RestrictTop"));
            Assert.Equal("3 / 5", text(Map + "/Info/RestrictBot"));
            Assert.Equal("2", text(Map + "/Info/Icon/text"));
            run("click " + Map + "/Info/BackButton");
            Assert.Null(GameObject.Find(Map + "/Info"));

            run("click " + Mission + 1);
            Assert.Equal("Набег", text(Map + "/Info/Type"));
            // a mission whose type is not restricted shows no count of battles
            Assert.False(GameObject.Find(Map + "/Info/RestrictTop").GetComponent<Text>().enabled);
            run("click " + Map + "/Info/StartButton");

            Assert.Null(GameObject.Find(Map));
            Assert.Null(GameObject.Find("Canvas/MainUi/MapButton"));
            Assert.Equal("10:00", text("Canvas/BattlePanel/CountdownTimer/Text"));
            Assert.Null(GameObject.Find("Townsman(Clone)"));
            run("frames 50");
            Assert.True(camera.transform.position.x < 800, "the camera frames the battle");
            Assert.NotNull(GameObject.Find("Melee_Swordsman(Clone)"));
        }

        [Fact]
        public void ARestrictedMissionShowsItsCooldownAndIsRefused()
        {
            start();
            run("click Canvas/MainUi/MapButton");
            run("click " + Mission + 3);
            Assert.Equal("Штурм", text(Map + "/Info/Type"));
            Assert.Equal("До новых боёв:", text(Map + "/Info/RestrictTop"));
            Assert.Equal("1:30:00", text(Map + "/Info/RestrictBot"));
            Assert.False(GameObject.Find(Map + "/Info/StartButton").GetComponent<Image>().enabled);
            run("frames 100");
            Assert.Equal("1:29:58", text(Map + "/Info/RestrictBot"));

            // its button's image is off, so a click does not reach it
            Assert.False(_host.Run("click " + Map + "/Info/StartButton"));
            run("frames 10");
            // the map stays open on the mission and the town goes on
            Assert.NotNull(GameObject.Find(Map + "/Info"));
            Assert.NotNull(GameObject.Find("Canvas/MainUi/MapButton"));
            Assert.NotNull(GameObject.Find("Townsman(Clone)"));
        }

        [Fact]
        public void WhenACooldownEndsEveryMissionOfItsTypeIsUnlocked()
        {
            // a second mission of the restricted type, whose cooldown ends in a second
            startWithMissions(data =>
            {
                data.Missions.Add(copy(data.Missions[2], 4));
                data.MissionRestricts.Single(r => r.Type == "Hard").TimeLeft = 1;
            });
            run("click Canvas/MainUi/MapButton");
            Func<IEnumerable<string>> icons = () => missions.Skip(2).Select(m => m.GetComponent<Image>().sprite.name);
            Assert.Equal(new[] { "icon_Hard_un", "icon_Hard_un" }, icons());
            run("frames 60");
            Assert.Equal(new[] { "icon_Hard", "icon_Hard" }, icons());
        }

        private static AudioSource[] sources
        {
            get { return GameObject.Find("SoundManager").GetComponents<AudioSource>(); }
        }

        [Fact]
        public void TheSettingsSlidersSetTheSoundManagersVolumes()
        {
            start();
            run("click Canvas/MainUi/SettingsButton");
            var sound = GameObject.Find("Canvas/Settings(Clone)/SoundSlider").GetComponent<Slider>();
            var music = GameObject.Find("Canvas/Settings(Clone)/MusicSlider").GetComponent<Slider>();
            Assert.Equal(new[] { 1f, 1f }, new[] { sound.value, music.value });
            Assert.All(sources, s => Assert.Equal(0.2f, s.volume, 4));
            // the test backend has no account id to show
            Assert.Equal("", text("Canvas/Settings(Clone)/AccountID"));

            run("slide Canvas/Settings(Clone)/SoundSlider 0.5");
            run("slide Canvas/Settings(Clone)/MusicSlider 0.25");
            // ten effect sources, then the music and its background
            Assert.All(sources.Take(10), s => Assert.Equal(0.1f, s.volume, 4));
            Assert.All(sources.Skip(10), s => Assert.Equal(0.05f, s.volume, 4));

            // the sound manager keeps the values for the next opening
            run("click Canvas/Settings(Clone)/BackButton");
            run("click Canvas/MainUi/SettingsButton");
            Assert.Equal(0.5f, GameObject.Find("Canvas/Settings(Clone)/SoundSlider").GetComponent<Slider>().value);
            Assert.Equal(0.25f, GameObject.Find("Canvas/Settings(Clone)/MusicSlider").GetComponent<Slider>().value);
        }

        [Fact]
        public void OnTheServerClientTheSettingsShowTheAccountId()
        {
            start(server: true);
            var id = text("Canvas/LoadingScreen(Clone)/AccountID").Substring("Account ID: ".Length);
            Assert.NotEqual("", id);

            // the loading screen never lets the player reach the settings button, so the window is made as the UI factory makes it
            var settings = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ui/Settings"));
            _host.Container.InjectGameObject(settings);
            Assert.Equal("ID: " + id, settings.transform.Find("AccountID").GetComponent<Text>().text);
        }

        [Fact]
        public void EveryTextShownComesFromTheRussianLocalization()
        {
            // a text comes from Localization/ru when it is one of its values, with any {n} filled in;
            // figures (numbers, counts, times, percents, Roman levels) are the only other texts
            var values = JObject.Parse(Resources.Load<TextAsset>("Localization/ru").text).Properties().Select(p => (string)p.Value)
                .Select(v => new Regex("^" + string.Join(".*", Regex.Split(v, "\\{\\d+[^}]*\\}").Select(Regex.Escape)) + "$", RegexOptions.Singleline))
                .ToList();
            void assertShownTextsAreRussian(string where)
            {
                var shown = GameObject.Find("Canvas").GetComponentsInChildren<Text>().Where(t => t.enabled && t.text != "").Select(t => t.text).ToList();
                Assert.NotEmpty(shown);
                foreach (var text in shown)
                    Assert.True(Regex.IsMatch(text, "^[-+\\d\\s/:.,%IVX]*$") || values.Any(v => v.IsMatch(text)), where + ": " + text);
            }

            _host = new Host(false, false, false);
            run("frames 1");
            Assert.Equal("Соединение с сервером...", text("Canvas/LoadingScreen(Clone)/Caption"));
            assertShownTextsAreRussian("loading");
            run("frames 150");

            run("click Canvas/MainUi/MapButton");
            for (var i = 1; i <= 3; i++)
            {
                run("click " + Mission + i);
                assertShownTextsAreRussian("mission " + i);
                run("click " + Map + "/Info/BackButton");
            }
            run("click " + Map + "/CloseButton");

            foreach (var button in new[] { "SettingsButton", "TowerMenuButton", "CampButton", "RosterButton", "ShopButton" })
            {
                run("click Canvas/MainUi/" + button);
                run("frames 2");
                assertShownTextsAreRussian(button);
                run("key escape");
            }
        }

        [Fact]
        public void AKeyMissingFromTheLocalizationShowsAsTheKeyInBrackets()
        {
            var resources = copyOfResources();
            var ru = JObject.Parse(File.ReadAllText(Path.Combine(resources, "Localization", "ru.json")));
            ru.Remove("settings-title");
            ru.Remove("missioninfo-missiontype-Fast");
            File.WriteAllText(Path.Combine(resources, "Localization", "ru.json"), ru.ToString());
            Resources.Root = resources;

            start();
            run("click Canvas/MainUi/SettingsButton");
            Assert.Equal("[settings-title]", text("Canvas/Settings(Clone)/Title"));
            Assert.Equal("Звуки", text("Canvas/Settings(Clone)/SoundLabel"));
            run("key escape");
            run("click Canvas/MainUi/MapButton");
            run("click " + Mission + 1);
            Assert.Equal("[missioninfo-missiontype-Fast]", text(Map + "/Info/Type"));
        }

        [Fact]
        public void ATutorialStageIsQueuedForAnalyticsAndReportedAnIntervalLater()
        {
            start(tutorial: true);
            var before = AppMetrica.ReportedEvents.Count;
            // the first stage's popup, once its text is written, goes on at a tap on the background
            run("frames 100");
            run("click TutorialCanvas(Clone)/Tutorial/LockBackground");
            Assert.Equal(1, Time.timeScale);

            run("frames 70");
            Assert.Equal(before, AppMetrica.ReportedEvents.Count);
            run("frames 10");
            var reported = AppMetrica.ReportedEvents.Skip(before).Single();
            Assert.Equal("Tutorial", reported.Name);
            Assert.Equal(1, reported.Parameters["Stage"]);
        }

        [Fact]
        public void TheMusicSwitchesBetweenTownAndBattleAndEffectsPlayByType()
        {
            start();
            // ten effect sources, then the music and its background
            Assert.Equal(12, sources.Length);
            Assert.Equal(new[] { "Ambient_Night", "Music_Ballad" }, sources.Skip(10).Select(s => s.clip.name));
            Assert.Equal(0.2f, sources[10].volume, 4);

            run("click Canvas/MainUi/MapButton");
            Assert.Single(sources.Take(10), s => s.isPlaying && s.clip.name == "Button_3" && s.time < 0.1f);
            // the same effect again within 0.3 s plays once
            run("click " + Mission + 1);
            run("click " + Map + "/Info/BackButton");
            Assert.Single(sources.Take(10), s => s.isPlaying && s.clip.name == "Button_4");

            run("click " + Mission + 1);
            run("frames 20");
            run("click " + Map + "/Info/StartButton");
            Assert.Contains(sources.Take(10), s => s.isPlaying && s.clip.name == "NextWave");
            // the town music fades out over a second, then a battle track takes its place
            run("frames 60");
            Assert.Contains(sources[10].clip.name, new[] { "Music_Acoustic Adventure", "Music_Tavern" });
            Assert.Null(sources[11].clip);

            // leaving the battle brings the town music back
            foreach (var button in new[] { "PauseBack/PauseButton", "MenuButton", "Menu/ThreeButtons/LeaveButton", "LeaveWindow/YesButton" })
                run("click Canvas/BattlePanel/" + button);
            run("frames 150");
            Assert.Equal(new[] { "Ambient_Night", "Music_Ballad" }, sources.Skip(10).Select(s => s.clip.name));
            Assert.Equal(0.2f, sources[10].volume, 4);
        }
    }
}
