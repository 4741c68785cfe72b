/*
 * Plays the game's tutorial end to end through a Host that takes text commands ("frames N", "tap
 * X", "click path"). It asserts popup texts, highlighted objects, saved PlayerPrefs values,
 * rewards and resource counters along the way. Each test instance gets its own temp
 * persistentDataPath, and restart disposes any previous Host before building a new one, so a test
 * can quit and relaunch mid-tutorial to check what is resumed. The helpers poll one frame at a
 * time: popup until the text has finished typing, waitFor until an object exists, and fight for
 * whole battle rounds. service pulls private fields out of TutorialBehaviour by reflection so
 * tests can send game events directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UI.Tutorial;
using Assets.Scripts.Zones;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tutorial (--tutorial), walked as a player would: clicks on what it lights up, taps on the world.</summary>
    public class TutorialTests : IDisposable
    {
        /// <summary>
        /// Hierarchy prefix of the tutorial root under the instantiated canvas; because the paths
        /// contain slashes, GameObject.Find matches them by hierarchy rather than by bare name.
        /// </summary>
        private const string TUTORIAL = "TutorialCanvas(Clone)/Tutorial/";
        /// <summary>
        /// The running game, replaced on every restart and disposed with the test.
        /// </summary>
        private Host _host;

        public TutorialTests()
        {
            // xUnit builds a new instance for each test, so every test writes its save data under
            // a fresh unique folder.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "tutorial-" + Guid.NewGuid());
        }

        public void Dispose()
        {
            _host?.Dispose();
            // Cleared only after the host is gone, so the host never sees a null path while it is
            // still alive.
            Application.persistentDataPath = null;
        }

        /// <summary>Starts (or starts again) the game with the tutorial, as the example does.</summary>
        private void restart(bool fresh)
        {
            // The previous host must be disposed first so that two games never run side by side;
            // what the saved data keeps across this point is what the resume tests check.
            _host?.Dispose();
            // fresh is passed straight through: true starts the tutorial from its beginning even
            // after it was finished, and false resumes from saved progress.
            _host = new Host(false, true, fresh);
            // Gives the new game frames to start up before any assertion looks at the scene.
            run("frames 150");
        }

        private void run(string command)
        {
            // The command doubles as the assertion message, so a failing step reports which tap or
            // click went wrong.
            Assert.True(_host.Run(command), command);
        }

        /// <summary>Waits, as a player reads, until the tutorial's popup has typed its text, and gives that text.</summary>
        private string popup(int frames = 1500)
        {
            // Polls once per frame for at most the given number of frames (1500 by default).
            for (var i = 0; i < frames; i++)
            {
                var go = GameObject.Find(TUTORIAL + "Popup");
                // The popup counts as readable only when it exists and its typing effect reports
                // no text left to write.
                if (go != null && !go.GetComponent<TutorialPopupTextBehaviour>().HasWrittingText())
                    return go.transform.Find("ScalingCore/Cloud/Text").GetComponent<Text>().text.Replace("<color=#00000000></color>", "");
                // Advances the game one frame between checks.
                _host.Run("frames 1");
            }
            // Thrown when no finished popup appears within the frame budget, which fails the test
            // at this call.
            throw new Xunit.Sdk.XunitException("no popup");
        }

        private void waitFor(string path, int frames)
        {
            // Stops early as soon as the object exists, so the budget is an upper bound rather
            // than a fixed wait.
            for (var i = 0; i < frames && GameObject.Find(path) == null; i++)
                _host.Run("frames 1");
            // Checked again after the loop, so running out of frames fails here instead of at a
            // later, less telling step.
            Assert.NotNull(GameObject.Find(path));
        }

        private static bool active(string path)
        {
            // GameObject.Find returns only active objects, so this means "present and active", not
            // merely "exists in the scene".
            return GameObject.Find(path) != null;
        }

        /// <summary>The battle sector the tutorial lights up (the one holding a squad).</summary>
        private static string litSector()
        {
            // Single throws unless exactly one of Sector1 to Sector6 shows its Backlight, so this
            // also asserts that the tutorial lights a single sector.
            return Enumerable.Range(1, 6).Select(i => "Sector" + i).Single(s => active("BattleZone/" + s + "/Backlight"));
        }

        /// <summary>
        /// Fights as a player does until the object at the path shows: every second each floor is
        /// sent against the nearest sector with enemies (a tap on the floor, then one on the sector).
        /// </summary>
        private void fight(string until)
        {
            // Looked up once by bare name; a missing sector throws here, before any fighting
            // starts.
            var sectors = Enumerable.Range(1, 6).Select(i => GameObject.Find("Sector" + i).GetComponent<BattleZoneSectorBehaviour>()).ToList();
            // At most 60 rounds of 50 frames each, ending early once the target object is active.
            for (var i = 0; i < 60 && !active(until); i++)
            {
                // Takes the lowest-numbered sector, in the order 1 to 6, that still reports
                // enemies.
                var sector = sectors.FirstOrDefault(s => s.GetEnemies().Any());
                if (sector != null)
                {
                    // For each of the four floors, a tap on its selector and then a tap on the
                    // chosen sector, which is the same two-tap order the tutorial teaches.
                    foreach (var floor in new[] { "Bow", "Rifle", "Ballista", "Mortar" })
                    {
                        run("tap " + floor + "FloorSelector");
                        run("tap " + sector.name);
                    }
                }
                run("frames 50");
            }
            // Fails if the target never showed within the 60 rounds.
            Assert.True(active(until), until);
        }

        /// <summary>One of the game's services, as the tutorial was given it (its event bus, its player model).</summary>
        private static T service<T>(string field)
        {
            // Works only while the tutorial object exists; once the tutorial has finished and is
            // gone, this lookup fails.
            var tutorial = GameObject.Find("Tutorial").GetComponent<TutorialBehaviour>();
            // Reads a private instance field by name and casts it; a wrong field name makes
            // GetField return null and the call throw.
            return (T)typeof(TutorialBehaviour).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tutorial);
        }

        private static string text(string path)
        {
            // Reads the label of a UI Text at a hierarchy path.
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void TheTutorialWalksFromTheFirstBattleThroughTheTownMenusAndTheSecondBattleToItsFinish()
        {
            restart(true);

            // the first mission starts at once, paused under its popup; no spells, no pause button yet
            Assert.Equal("Командир, враги идут на наш город! Башня — наша последняя защита.", popup());
            // The game stays frozen at time scale 0 until the first popup is dismissed with a
            // click on the lock background.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(active(TUTORIAL + "LockBackground"));
            Assert.False(active("Canvas/SpellsPanel/Spell0"));
            Assert.False(active("Canvas/BattlePanel/PauseBack"));
            run("click " + TUTORIAL + "LockBackground");
            Assert.Equal(1f, Time.timeScale);

            Assert.Equal("Враги подошли. Нажми на этаж лучников.", popup());
            Assert.True(active("BowFloorSelector/TutorialBacklight"));
            // The saved stage is still 0 at the bow-floor stage, and it jumps to 3 only once the
            // first battle's taps are done.
            Assert.Equal(0, PlayerPrefs.GetInt("StageNum"));
            run("tap BowFloorSelector");
            Assert.Equal("Теперь нажми на участок с врагами, и лучники начнут стрелять.", popup());
            Assert.Equal("Sector1", litSector());
            // A tap on the unlit Sector2 must not advance the tutorial; only the lit Sector1
            // brings the next popup.
            run("tap Sector2");
            run("tap Sector1");
            Assert.Equal("Отлично! Когда бой закончится, нажми на башню в городе.", popup());
            Assert.Equal(3, PlayerPrefs.GetInt("StageNum"));
            // Waits up to 1000 frames for the battle to end, then lets the result panel fill in
            // before the reward is read.
            waitFor("Canvas/BattleResultPanel/All/BackButton", 1000);
            run("frames 40");
            Assert.Equal("20", text("Canvas/BattleResultPanel/All/Rewards/Reward0/Text"));
            run("click Canvas/BattleResultPanel/All/BackButton");
            run("frames 20");

            // the tower menu: a defender for the empty slot on the rifle floor, then the tower upgrade
            run("tap TowerButton");
            Assert.Equal("Это меню башни. На каждом этаже своё оружие и до четырёх героев.", popup());
            run("click " + TUTORIAL + "LockBackground");
            Assert.Equal("На этаже стрелков есть свободное место. Нажми на него.", popup());
            Assert.True(active(TUTORIAL + "SubjectPanel/TowerDefenderEmptySlotOnRifleFloor"));
            Assert.True(active(TUTORIAL + "BacklightRectButton"));
            run("click " + TUTORIAL + "BacklightRectButton");
            Assert.Equal("Выбери свободного героя для этого этажа.", popup());
            // The saved stage stays at 4 two popups into the tower menu, which shows that only a
            // checkpoint is saved, not the stage on screen.
            Assert.Equal(4, PlayerPrefs.GetInt("StageNum"));
            run("click " + TUTORIAL + "BacklightRectButton");
            Assert.Equal("Герой на посту! Золота хватает на улучшение башни. Нажми «Улучшить».", popup());
            // The counter reads 5 of 8 once the new defender has been placed on the rifle floor.
            Assert.Equal("5 / 8", text("Canvas/Menu(Clone)/DefendersCounter"));
            run("click " + TUTORIAL + "BacklightRectButton");
            Assert.Equal("Улучшение даст башне больше здоровья, мест для героев и заклинаний. Подтверди улучшение.", popup());
            // At the confirm stage nothing is lit, so the real upgrade button is clicked after the
            // lock background has been dismissed.
            Assert.Empty(GameObject.Find(TUTORIAL + "SubjectPanel").transform.Cast<Transform>());
            run("click " + TUTORIAL + "LockBackground");
            run("click Canvas/Building(Clone)/UpgradeButton");
            Assert.Equal("Башня стала крепче! Закрой меню и загляни в лагерь.", popup());
            Assert.Equal("Уровень башни 2", text("Canvas/Building(Clone)/TowerLevel"));
            run("click " + TUTORIAL + "LockBackground");
            run("click Canvas/Building(Clone)/BackButton");
            run("click Canvas/Menu(Clone)/BackButton");

            // the camp: hire a defender with the two taps
            Assert.Equal("Нажми на лагерь: там можно нанять новых героев.", popup());
            run("tap Camp");
            Assert.Equal("Это лагерь. Выбери героя, которого хочешь нанять.", popup());
            run("click " + TUTORIAL + "BacklightRectButton");
            Assert.Equal("Нажми «Нанять» ещё раз, чтобы подтвердить. Потом вернись в город.", popup());
            run("click " + TUTORIAL + "LockBackground");
            run("click Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            run("frames 70");
            // After the hire and 70 frames for the counter to update, the shop shows 96 gold.
            Assert.Equal("96", text("Canvas/Shop(Clone)/Resources/Gold"));
            run("click Canvas/Shop(Clone)/BackButton");

            // the map gives the second tutorial mission
            Assert.Equal("Пора в бой! Открой карту.", popup());
            run("click " + TUTORIAL + "BacklightRectButton");
            Assert.Equal("На карте отмечены миссии. Нажми на миссию, чтобы узнать о ней больше.", popup());
            run("click " + TUTORIAL + "LockBackground");
            run("click Canvas/MissionsMap/Map/Objects/MissionTemplate(Clone)");
            Assert.Equal("Здесь видно врагов и награду за победу. Нажми «В бой».", popup());
            Assert.Equal("30", text("Canvas/MissionsMap/Map/Info/Reward0Text"));
            run("click " + TUTORIAL + "LockBackground");
            run("click Canvas/MissionsMap/Map/Info/StartButton");

            // the second battle: spells now, any floor, the pause button, then the ram's wave
            Assert.Equal("Теперь враги сильнее и могут ранить героев. На помощь придут заклинания — они внизу экрана.", popup());
            Assert.True(active("Canvas/SpellsPanel/Spell0"));
            run("click " + TUTORIAL + "LockBackground");
            Assert.Equal("Враги подошли. Выбери любой этаж башни.", popup());
            // The mortar floor is lit, yet the rifle floor is tapped, because this stage accepts
            // any floor.
            Assert.True(active("MortarFloorSelector/TutorialBacklight"));
            run("tap RifleFloorSelector");
            Assert.Equal("Теперь выбери участок, который нужно атаковать.", popup());
            run("tap " + litSector());
            Assert.StartsWith("Кнопка паузы останавливает бой", popup());
            Assert.True(active("Canvas/BattlePanel/PauseBack"));
            run("click " + TUTORIAL + "LockBackground");
            // Fights until the next locking popup appears, which is the ram's warning.
            fight(TUTORIAL + "LockBackground");
            Assert.Equal("Таран! Его броню трудно пробить. Бей по нему со всех этажей и заклинаниями.", popup());
            run("click " + TUTORIAL + "LockBackground");
            Assert.Equal("После боя загляни в казарму: раненым героям нужна помощь.", popup());
            // Stage 21 lies past the second battle's block, 14 to 20.
            Assert.Equal(21, PlayerPrefs.GetInt("StageNum"));
            // a ram down to 1 health dies of its next tutorial hit
            var ram = GameObject.Find("Chargable_Ram(Clone)").GetComponent<CharacterBehaviour>();
            ram.Model.Health.Value = 1;
            // Sent through the tutorial's own event bus, so the tutorial's damage rules apply: 30
            // damage against 1 health leaves exactly 0.
            service<EventService>("_eventService").SendMessage(new CharacterDamageInflictedEvent(ram, new WeaponModel { Damage = 30 }));
            Assert.Equal(0, ram.Model.Health.Value);
            // The ram is dead, so the fight only has to finish off the rest of the wave.
            fight("Canvas/BattleResultPanel/All/BackButton");
            run("frames 40");
            Assert.Equal("30", text("Canvas/BattleResultPanel/All/Rewards/Reward0/Text"));
            Assert.Equal("10", text("Canvas/BattleResultPanel/All/Rewards/Reward1/Text"));
            run("click Canvas/BattleResultPanel/All/BackButton");
            run("frames 20");

            // the barracks: the wounded defender's card, its info, and back to the town
            run("tap Barracks");
            Assert.Equal("Этот герой ранен. Нажми на него.", popup());
            Assert.True(active(TUTORIAL + "SubjectPanel/DefenderRosterCardDamaged"));
            run("click " + TUTORIAL + "BacklightRectButton");
            Assert.StartsWith("Раненые герои лечатся сами", popup());
            // The wounded defender's info shows 60 of 150 health.
            Assert.Equal("60 / 150", text("Canvas/DefenderInfo(Clone)/Health/Hp"));
            run("click " + TUTORIAL + "LockBackground");
            run("click Canvas/DefenderInfo(Clone)/BackButton");
            run("click Canvas/Roster(Clone)/BackButton");
            Assert.Equal("Обучение окончено. Защищай город, командир!", popup());
            run("click " + TUTORIAL + "LockBackground");
            run("frames 1");
            // Finishing removes the tutorial object and saves the finished flag as 1.
            Assert.False(active("TutorialCanvas(Clone)/Tutorial"));
            Assert.Equal(1, PlayerPrefs.GetInt("TutorialFinished"));
        }

        [Fact]
        public void ARestartResumesFromTheStartOfItsCheckpointBlockAndAFinishedTutorialComesBackOnlyFresh()
        {
            // left inside the tower menu's block (stages 4 to 7): the menu opens by itself at the block's start
            PlayerPrefs.SetInt("StageNum", 4);
            PlayerPrefs.Save();
            // restart(false) keeps the StageNum saved above; Save writes it out before the old
            // host is replaced.
            restart(false);
            Assert.True(active("Canvas/Menu(Clone)"));
            Assert.Equal("Это меню башни. На каждом этаже своё оружие и до четырёх героев.", popup());
            run("click " + TUTORIAL + "LockBackground");
            Assert.Equal("На этаже стрелков есть свободное место. Нажми на него.", popup());
            Assert.Equal(4, PlayerPrefs.GetInt("StageNum"));
            // Even after a popup has been passed, a relaunch goes back to the block's first popup,
            // because the saved stage is still 4.
            restart(false);
            Assert.Equal("Это меню башни. На каждом этаже своё оружие и до четырёх героев.", popup());

            // left inside the second battle's block (stages 14 to 20), here in its battle: the map gives its first stage and mission 902 again
            PlayerPrefs.SetInt("StageNum", 14);
            PlayerPrefs.Save();
            restart(false);
            run("click Canvas/MainUi/MapButton");
            Assert.Equal("На карте отмечены миссии. Нажми на миссию, чтобы узнать о ней больше.", popup());
            run("click " + TUTORIAL + "LockBackground");
            run("click Canvas/MissionsMap/Map/Objects/MissionTemplate(Clone)");
            // Called only to wait for the typing to finish before the lock background is clicked.
            popup();
            run("click " + TUTORIAL + "LockBackground");
            run("click Canvas/MissionsMap/Map/Info/StartButton");
            Assert.StartsWith("Теперь враги сильнее", popup());
            // Starting the battle still leaves the checkpoint at 14, the first stage of its block.
            Assert.Equal(14, PlayerPrefs.GetInt("StageNum"));
            restart(false);
            run("click Canvas/MainUi/MapButton");
            Assert.Equal("На карте отмечены миссии. Нажми на миссию, чтобы узнать о ней больше.", popup());
            // Relaunched mid-battle, the map offers a single mission with the same reward of 30 as
            // before.
            Assert.Equal(1, GameObject.Find("Canvas/MissionsMap/Map/Objects").transform.childCount);
            run("click Canvas/MissionsMap/Map/Objects/MissionTemplate(Clone)");
            Assert.Equal("30", text("Canvas/MissionsMap/Map/Info/Reward0Text"));

            PlayerPrefs.SetInt("TutorialFinished", 1);
            restart(false);
            // With the finished flag set and no fresh start, no tutorial object is created at all,
            // and the town shows 150 gold.
            Assert.Null(GameObject.Find("Tutorial"));
            Assert.Equal("150", text("Canvas/MainUi/ResourcesBar/Gold"));

            restart(true);
            Assert.Equal("Командир, враги идут на наш город! Башня — наша последняя защита.", popup());
            // A fresh start clears the finished flag and replays the tutorial from its first
            // popup.
            Assert.Equal(0, PlayerPrefs.GetInt("TutorialFinished"));
        }

        [Fact]
        public void AStageLetsOnlyItsOwnObjectBeClickedAndIgnoresClicksWhileItsTextIsTyping()
        {
            PlayerPrefs.SetInt("StageNum", 10);
            PlayerPrefs.Save();
            restart(false);
            // Stage 10 shows no popup at launch; its popup appears only after the tower menu has
            // been opened and closed again.
            Assert.False(active(TUTORIAL + "Popup"));
            run("click Canvas/MainUi/TowerMenuButton");
            run("click Canvas/Menu(Clone)/BackButton");
            Assert.Equal("Нажми на лагерь: там можно нанять новых героев.", popup());

            // the other town buttons are hidden and the market button is refused
            Assert.False(GameObject.Find("Barracks").GetComponent<SpriteRenderer>().enabled);
            run("tap Barracks");
            Assert.False(active("Canvas/Roster(Clone)"));
            run("click Canvas/MainUi/ShopButton");
            Assert.False(active("Canvas/ResourcesShop(Clone)"));

            // a click while the text types is dropped; one beside the lit button is a miss
            run("tap Camp");
            // Only 10 frames, so the lit button is there while the popup is still typing, which
            // the next line checks.
            waitFor(TUTORIAL + "BacklightRectButton", 10);
            Assert.True(GameObject.Find(TUTORIAL + "Popup").GetComponent<TutorialPopupTextBehaviour>().HasWrittingText());
            // This click lands while the text types and is dropped: the popup that follows is the
            // same one, not the next stage.
            run("click " + TUTORIAL + "BacklightRectButton");
            Assert.Equal("Это лагерь. Выбери героя, которого хочешь нанять.", popup());
            // A click on the lock background instead of the lit button shows the miss marker and
            // leaves the stage where it was.
            run("click " + TUTORIAL + "LockBackground");
            Assert.True(active(TUTORIAL + "MissClick"));
            Assert.Equal("Это лагерь. Выбери героя, которого хочешь нанять.", popup());
            run("click " + TUTORIAL + "BacklightRectButton");
            Assert.Equal("Нажми «Нанять» ещё раз, чтобы подтвердить. Потом вернись в город.", popup());
        }

        [Fact]
        public void ThePopupSitsAtItsStagesAnchorOnADeviceWhoseNumbersUseADecimalComma()
        {
            var culture = CultureInfo.CurrentCulture;
            // In ru-RU the decimal separator is a comma, so an anchor written as "0.5 0.25" has to
            // be read without the current culture to give 0.5.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                restart(true);
                popup();
                // the first stage's anchor, "0.5 0.25", measured from the top
                Assert.Equal(new Vector2(0.5f, 0.75f), GameObject.Find(TUTORIAL + "Popup").GetComponent<RectTransform>().anchorMin);
            }
            finally
            {
                // Restored in finally so that a failure here cannot leave the Russian culture
                // behind.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DefendersTakeNoDamageEnemiesDieInOneShotAndTheTowerHoldsUntilTheStageThatAllowsDamage()
        {
            restart(true);
            popup();
            run("click " + TUTORIAL + "LockBackground");
            // Gives the first wave frames to spawn, so the hunter and the swordsman exist to be
            // found.
            run("frames 60");
            var events = service<EventService>("_eventService");
            var hunter = GameObject.Find("hunter(Clone)").GetComponent<CharacterBehaviour>();
            var swordsman = GameObject.Find("Melee_Swordsman(Clone)").GetComponent<CharacterBehaviour>();
            var health = hunter.Model.Health.Value;

            events.SendMessage(new CharacterDamageInflictedEvent(hunter, new WeaponModel { Damage = 30 }));
            events.SendMessage(new CharacterDamageInflictedEvent(swordsman, new WeaponModel { Damage = 1 }));
            events.SendMessage(new TowerTakesDamageEvent(new WeaponModel { Damage = 1000, AttackSoundKind = "Hit" }));
            // During the first battle, 30 damage leaves the hunter's health unchanged, while 1
            // damage kills the swordsman outright.
            Assert.Equal(health, hunter.Model.Health.Value);
            Assert.Equal(0, swordsman.Model.Health.Value);
            var tower = service<GameModelService>("_gameModelService").PlayerModel.Properties.Health;
            // A 1000-damage hit leaves the tower at 60% of its maximum: with a maximum of 500, for
            // example, it stays at 300.
            Assert.Equal(tower.MaxValue * 60 / 100, tower.Value);

            // from the second battle's first stage on, defenders are hurt
            PlayerPrefs.SetInt("StageNum", 16);
            // The new host has new objects, so the event bus and the hunter have to be fetched
            // again below.
            restart(false);
            events = service<EventService>("_eventService");
            hunter = GameObject.Find("hunter(Clone)").GetComponent<CharacterBehaviour>();
            events.SendMessage(new CharacterDamageInflictedEvent(hunter, new WeaponModel { Damage = 30 }));
            // This assumes the hunter starts this run with the same health it had in the first
            // run, so 30 damage now shows as exactly 30 less.
            Assert.Equal(health - 30, hunter.Model.Health.Value);
        }
    }
}
