/*
 * Drives whole battles through the test host the way a player would: missions are picked on the
 * map, floors and sectors are tapped, the pause menu and the result panel are clicked, and the
 * outcome is read from scene texts, positions and model values. Game services that no accessor
 * exposes, such as the event service, the game model, the balance service, impacts and squads, are
 * reached by reading private fields through reflection. Tests also send damage and shot events
 * directly, cast impacts and start battles with backend waves they have changed. Each walk
 * switches PlayerLoop.Step to 0.1 s frames and puts it back to 0.02 s, and Dispose restores it as
 * well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.AI;
using Assets.Scripts.AI.Armory;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Controllers;
using Assets.Scripts.Factories;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.UI.TowerMenu;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Battles run from the example as a player would: a mission from the map, floors and sectors
    /// tapped, the pause menu and the result panel clicked. Walks with no shot in flight are run
    /// on longer frames (PlayerLoop.Step), fights on the normal ones.
    /// </summary>
    public class BattleJobsTests : SceneTests
    {
        public BattleJobsTests()
        {
            // A fixed seed makes every random roll in the game repeat from run to run, so the
            // exact healths, counts and damage numbers asserted below stay the same.
            UnityEngine.Random.InitState(7);
        }

        public override void Dispose()
        {
            // walk and walkUntil only put the step back on a normal return, so a failed assertion
            // inside them would leave 0.1 s frames behind; resetting it here keeps the next test
            // on normal frames.
            PlayerLoop.Step = 0.02f;
            base.Dispose();
        }

        /// <summary>A private field of the game's (where no accessor shows the state).</summary>
        private static FieldInfo fieldOf(object target, string name)
        {
            // Climbs from the runtime type through each base type, because Type.GetField with
            // NonPublic does not return private fields that a base class declares.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (info != null)
                    return info;
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Reads the field as found by fieldOf; the cast throws if the stored value is not a T.
        /// </summary>
        private static T member<T>(object target, string name)
        {
            return (T)fieldOf(target, name).GetValue(target);
        }

        /// <summary>
        /// GameObject.Find takes a slash-separated hierarchy path and returns null when nothing
        /// matches, so a wrong path fails here with a NullReferenceException.
        /// </summary>
        private static T scene<T>(string path) where T : Component
        {
            return GameObject.Find(path).GetComponent<T>();
        }

        /// <summary>
        /// The event service is reached through the waves controller's private field, and the game
        /// model through the tower controller's, so both are the instances the running scene
        /// actually uses.
        /// </summary>
        private static EventService events => member<EventService>(scene<WavesControllerBehaviour>("BattleZone"), "_eventService");

        private static GameModelService model => member<GameModelService>(scene<TowerControllerBehaviour>("Tower"), "_gameModelService");

        private void tap(string path)
        {
            // The path is passed as the assertion message, so a failed tap names what it could not
            // hit.
            Assert.True(_host.Run("tap " + path), path);
        }

        /// <summary>Opens the map, the mission at that place in the list and starts it.</summary>
        private void startMission(int index)
        {
            click("Canvas/MainUi/MapButton");
            // The index selects a child of the map's object list in hierarchy order, so
            // startMission(1) opens the second mission there.
            var mission = GameObject.Find("Canvas/MissionsMap/Map/Objects").transform.GetChild(index).gameObject;
            Assert.True(EventSystem.Click(mission));
            // One frame passes before the start button is clicked.
            _host.Run("frames 1");
            click("Canvas/MissionsMap/Map/Info/StartButton");
        }

        /// <summary>Runs the given game seconds on frames of 0.1 s (nothing may be in flight).</summary>
        private void walk(float seconds)
        {
            // At 0.1 s a frame, the seconds become RoundToInt(seconds * 10) frames: walk(20) runs
            // 200 frames and walk(21.5f) runs 215.
            PlayerLoop.Step = 0.1f;
            _host.Run("frames " + Mathf.RoundToInt(seconds * 10));
            PlayerLoop.Step = 0.02f;
        }

        /// <summary>Runs frames of 0.1 s until the condition holds (nothing that hits may be in flight).</summary>
        private void walkUntil(Func<bool> condition, float seconds)
        {
            // The limit is given in seconds of 0.1 s frames, so walkUntil(cond, 20) tries at most
            // 200 frames before it asserts.
            PlayerLoop.Step = 0.1f;
            until(condition, Mathf.RoundToInt(seconds * 10));
            PlayerLoop.Step = 0.02f;
        }

        /// <summary>Waits for the result panel's statistics, returns its texts and goes back to the town.</summary>
        private string result()
        {
            // the statistics are written as the flag ends its slide in
            until(() => GameObject.Find("Canvas/BattleResultPanel/All/Flag")?.transform.localPosition.x == 72f, 300);
            // One more frame after the flag stops, before the texts are read.
            _host.Run("frames 1");
            // The texts are read while the panel is still open, because the back click clears
            // them.
            var shown = texts("BattleResultPanel");
            click("Canvas/BattleResultPanel/All/BackButton");
            Assert.NotNull(GameObject.Find("Canvas/MainUi/MapButton"));
            // closed, the panel shows nothing, its level and counts neither
            Assert.Equal("", texts("BattleResultPanel"));
            return shown;
        }

        /// <summary>Taps the floor's selector, then the sector.</summary>
        private void send(string floor, int sector)
        {
            // The floor's selector has to be tapped first, since the sector tap sends whichever
            // floor is selected.
            tap("Tower/" + floor + "Floor_1(Clone)/" + floor + "FloorSelector");
            tap("BattleZone/Sector" + sector);
        }

        /// <summary>Runs frames until the condition holds, at most the given number.</summary>
        private void until(Func<bool> condition, int frames)
        {
            // The condition is checked before each frame, so when it already holds no frame runs.
            for (var i = 0; i < frames && !condition(); i++)
                _host.Run("frames 1");
            // The condition is checked once more after the loop, so it also has to hold after the
            // last frame that was allowed.
            Assert.True(condition());
        }

        private static int[] bannerStates()
        {
            // One state per banner, in hierarchy order: the tests expect a single 1 on the banner
            // of the current wave, 0 on later waves and 2 on finished ones.
            return GameObject.Find("Canvas/BattlePanel/BannerGroup").GetComponentsInChildren<BattleBannerBehaviour>().Select(b => b.State).ToArray();
        }

        private static List<CharacterBehaviour> enemies(string name)
        {
            var zone = GameObject.Find("BattleZone").transform;
            // Only the direct children of BattleZone named after the prefab count, and a destroyed
            // enemy drops out of the list once Unity has removed it.
            return zone.Cast<Transform>().Where(t => t.name == name + "(Clone)").Select(t => t.GetComponent<CharacterBehaviour>()).ToList();
        }

        private static string number(float value)
        {
            // The invariant culture and "0.##" print at most two decimals with a point, so 0.84
            // and 1.5 read the same on any machine.
            return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A wave of the backend's missions, to be changed and started alone.</summary>
        private static Wave backendWave(int mission, int wave)
        {
            MissionsData missions = null;
            // The missions are set inside the callback, so GetMissions has to invoke it before it
            // returns, or the next line fails on a null reference.
            member<IBackendClient>(scene<BattleResultPanelBehaviour>("Canvas/BattleResultPanel"), "_backendClient").GetMissions((error, data) => missions = data);
            // The wave comes from the data object that the backend handed back, so the tests that
            // change it and pass it to StartBattle run that changed wave.
            return missions.Missions[mission].Waves[wave];
        }

        private static List<string> damageNumbers()
        {
            // The shown numbers are read in hierarchy order; a number is destroyed after its
            // display time, so only recent hits are listed.
            return GameObject.Find("DamageNumbersCanvas").GetComponentsInChildren<DamageNumberBehaviour>().Select(n => n.Damage.text).ToList();
        }

        [Fact]
        public void AStartedMissionBringsItsScaledWavesAndShowsTheBattlePanelBannersAndSpells()
        {
            startMission(1);
            // Sixty frames of 0.02 s let 1.2 s of the battle run before the checks.
            _host.Run("frames 60");

            Assert.Null(GameObject.Find("Canvas/MainUi/MapButton"));
            Assert.Equal("09:58", texts("BattlePanel/CountdownTimer"));
            Assert.NotNull(GameObject.Find("Canvas/BattlePanel/HealthPanel"));
            // a banner a wave, the first lit
            Assert.Equal(new[] { 1, 0, 0 }, bannerStates());
            Assert.Equal("2; 3; 1", texts("SpellsPanel"));

            // the first wave is on the field; the later ones carry the coefficients of their level
            Assert.Equal(new[] { 40, 40, 40, 40 }, enemies("Melee_Swordsman").Select(e => e.Model.Health.Value));
            Assert.Equal(2, enemies("Ranged_Crossbowman").Count);
            var waves = member<List<EnemyWave>>(scene<WavesControllerBehaviour>("BattleZone"), "_waves");
            var spearman = waves[1].Squads[0].Enemies[0];
            // Max health, damage and tower damage of the second wave's first spearman, each after
            // that wave's scaling.
            Assert.Equal(new[] { 110, 5, 12 }, new[] { spearman.Health.MaxValue, spearman.Weapon.Damage, spearman.Weapon.TowerDamage });
            Assert.Equal(400, waves[2].Squads[0].Enemies[0].Health.Value);
        }

        [Fact]
        public void EnemiesWalkToTheirSectorsAndHitTheTowerAndEachChosenFloorFightsItsSector()
        {
            var shots = new List<string>();
            // Returning true keeps the subscription; the handler records every shot's weapon kind
            // for the check below.
            events.Subscribe<ShotEvent>(e => { shots.Add(e.Weapon.Kind); return true; });
            startMission(0);
            // After 20 s the first wave's swordsmen hold sector 1 and the archers sector 2, and
            // the tower has taken some damage while keeping part of its 250.
            walk(20);

            Assert.All(scene<BattleZoneSectorBehaviour>("BattleZone/Sector1").GetEnemies(), e => Assert.Equal("Melee_Swordsman(Clone)", e.name));
            Assert.Equal(3, scene<BattleZoneSectorBehaviour>("BattleZone/Sector1").GetEnemies().Count);
            Assert.Equal(2, scene<BattleZoneSectorBehaviour>("BattleZone/Sector2").GetEnemies().Count);
            Assert.InRange(model.PlayerModel.Properties.Health.Value, 1, 249);

            send("Bow", 1);
            send("Rifle", 1);
            send("Ballista", 1);
            send("Mortar", 2);
            Assert.All(new[] { "Bow", "Rifle", "Ballista", "Mortar" },
                f => Assert.Equal(EDefenceZoneState.Attack, scene<DefenceZoneBehaviour>("Tower/" + f + "Floor_1(Clone)").State));
            // the gunner carries the mortar's ammunition between the store and the weapon
            var gunner = GameObject.Find("Tower/MortarFloor_1(Clone)/gunner(Clone)").transform;
            var walked = new List<float>();
            // Thirty samples of 10 frames each cover 6 s of the gunner's trips between the store
            // and the mortar.
            for (var i = 0; i < 30; i++)
            {
                _host.Run("frames 10");
                walked.Add(gunner.position.x);
            }

            // Shots with no weapon kind are dropped and the kinds are sorted, so the check only
            // needs each of the four floors to have fired at least once.
            Assert.Equal(new[] { "ballista-1", "bow-1", "mortar-1", "rifle-1" }, shots.Where(s => s != null).Distinct().OrderBy(s => s));
            Assert.NotEmpty(damageNumbers());
            Assert.InRange(walked.Max() - walked.Min(), 100, 200);
            // the dead play their death for 3 s and are gone
            var fought = enemies("Melee_Swordsman").Concat(enemies("Ranged_Archer")).ToList();
            var dead = fought.Where(e => e.Model.Health.Value == 0).ToList();
            // The swordsmen and archers started as five together, and a removed enemy leaves the
            // list, so 5 minus the count is those already gone; added to those lying dead, between
            // 2 and 5 have been killed.
            Assert.InRange(dead.Count + 5 - fought.Count, 2, 5);
            // 160 frames make 3.2 s, just past the 3 s death, after which Unity's overloaded ==
            // reports every dead enemy as destroyed.
            _host.Run("frames 160");
            Assert.All(dead, e => Assert.True(e == null));
        }

        [Fact]
        public void TheFloorHintLitWhileAFloorIsSelectedGoesOutWhenThatFloorIsSentLeavingNoFrameOnTheOthers()
        {
            startMission(0);
            walk(20);
            // The rifles are sent to the archers' sector, and Bow is then selected but not sent,
            // so only the bow's selector frame should be lit when the hint comes.
            send("Rifle", 2);
            tap("Tower/BowFloor_1(Clone)/BowFloorSelector");
            Func<string, SpriteRenderer> frame = f => scene<SpriteRenderer>("Tower/" + f + "Floor_1(Clone)/" + f + "FloorSelector");
            // the rifles clear their sector; the floor hint then blinks every floor not attacking
            until(() => texts("DumbText") == "Выбери этаж башни", 1500);
            // While the hint blinks, a floor that is not attacking, Ballista here, shows its
            // frame.
            Assert.True(frame("Ballista").enabled);
            tap("BattleZone/Sector1");
            Assert.Equal(EDefenceZoneState.Attack, scene<DefenceZoneBehaviour>("Tower/BowFloor_1(Clone)").State);
            // Sending the selected bow floor turns the hint off, and no floor keeps its frame
            // enabled.
            Assert.All(new[] { "Bow", "Rifle", "Ballista", "Mortar" }, f => Assert.False(frame(f).enabled));
        }

        [Fact]
        public void TheAmmunitionRelayGoesOnPastItsDeadEachWalkerReturningToItsOwnPlace()
        {
            var mortar = model.PlayerModel.TowerZones.Single(z => z.ZoneType == EZoneType.Mortar);
            // Slots 1 and 2 of the mortar floor get the ranger and the veteran next to the gunner,
            // so three defenders share the relay; the roster is changed before the mission starts,
            // so the floor spawns with them.
            mortar.AssignedDefenders[1] = model.PlayerModel.Defenders.Single(d => d.Kind == "ranger").Id;
            mortar.AssignedDefenders[2] = model.PlayerModel.Defenders.Single(d => d.Kind == "veteran").Id;
            startMission(0);
            _host.Run("frames 1");
            Func<string, CharacterBehaviour> man = name => GameObject.Find("Tower/MortarFloor_1(Clone)/" + name + "(Clone)").GetComponent<CharacterBehaviour>();
            CharacterBehaviour gunner = man("gunner"), ranger = man("ranger"), veteran = man("veteran");
            // A 1000-damage weapon hit kills any of these defenders in one event.
            Action<CharacterBehaviour> kill = c => events.SendMessage(new CharacterDamageInflictedEvent(c, new WeaponModel { Damage = 1000 }));
            Func<CharacterBehaviour, float> x = c => c.transform.position.x;
            var place = x(veteran);

            // the gunner carries first; the ranger between them dies meanwhile, so the veteran carries
            // next and comes back to its own place as the gunner sets off again
            kill(ranger);
            // The veteran leaving its place shows that it took the next trip in place of the dead
            // ranger.
            walkUntil(() => x(veteran) != place, 20);
            var rest = x(gunner);
            walkUntil(() => x(gunner) != rest, 20);
            // The veteran is back within 15 units of where it stood when the gunner sets off
            // again.
            Assert.InRange(x(veteran), place - 15, place + 15);

            // the veteran, last in the roster, dies on its next trip: the gunner carries on alone
            place = x(veteran);
            walkUntil(() => x(veteran) != place, 20);
            rest = x(gunner);
            kill(veteran);
            // The gunner moving within 5 s after the veteran dies shows that the relay carries on
            // with one walker.
            walkUntil(() => x(gunner) != rest, 5);
        }

        [Fact]
        public void WinningEveryWaveShowsTheVictoryWithRewardsWavesAndKillsAndGoesBackToTheTown()
        {
            startMission(0);
            walk(20);
            send("Bow", 1);
            send("Rifle", 1);
            send("Ballista", 1);
            send("Mortar", 2);
            // After all four floors fight the first wave, the first banner turns to 2 and the
            // second is lit; this waits at most 600 frames of 0.02 s, which is 12 s.
            until(() => bannerStates().SequenceEqual(new[] { 2, 1 }), 600);
            // 21.5 s of walking brings the second wave to its sectors before the floors are sent
            // again.
            walk(21.5f);
            send("Bow", 1);
            send("Rifle", 1);
            send("Ballista", 1);
            send("Mortar", 2);
            // The countdown object disappears once the battle ends; this waits at most 800 frames.
            until(() => GameObject.Find("Canvas/BattlePanel/CountdownTimer") == null, 800);

            Assert.Empty(bannerStates());
            Assert.Null(GameObject.Find("Canvas/SpellsPanel/Spell0"));
            // the rewards (the test backend's 10 food and 20 gold), the mission level, waves, kills and wounded
            Assert.Equal("Победа; 10; 20; 1; 2; 9; 0", result());
            Assert.Null(GameObject.Find("Canvas/BattleResultPanel/All"));
            // Gold and food in the player model after the rewards were added.
            Assert.Equal(new[] { 170, 40 }, new[] { model.PlayerModel.Properties.Gold, model.PlayerModel.Properties.Food });
            Assert.Equal("170; 40; 12", texts("MainUi/ResourcesBar"));
        }

        [Fact]
        public void AWaveKilledBeforeItsLastSquadWalksInEndsAndTheNextWaveComes()
        {
            startMission(0);
            // This waits until both archers are on the field, at most 100 frames.
            until(() => enemies("Ranged_Archer").Count == 2, 100);
            // the archers fall before their squad's turn to walk in, then the swordsmen
            foreach (var enemy in enemies("Ranged_Archer").Concat(enemies("Melee_Swordsman")))
                events.SendMessage(new CharacterDamageInflictedEvent(enemy, new WeaponModel { Damage = 100 }));

            // Both waves are killed off by events, and the second banner lights within 100 frames
            // without the last squad walking in.
            until(() => bannerStates().SequenceEqual(new[] { 2, 1 }), 100);
        }

        [Fact]
        public void ASquadWiderThanItsSectorAttacksWithTheMembersThatFoundAPlace()
        {
            var wave = backendWave(0, 0);
            // Ten swordsmen and no archers, so only the first lane is used and it cannot hold them
            // all.
            wave.Squads.First(s => s.Kind == "Swordsman").Count = 10;
            wave.Squads.First(s => s.Kind == "Archer").Count = 0;
            scene<WavesControllerBehaviour>("BattleZone").StartBattle(new Mission { Id = 1, Level = 1, Waves = new List<Wave> { wave } });
            walk(20);

            // ten swordsmen do not fit the first lane; those placed arrive and hit the tower
            var placed = scene<BattleZoneSectorBehaviour>("BattleZone/Sector1").GetEnemies().Count;
            // At least one swordsman found a place, and fewer than all ten did.
            Assert.InRange(placed, 1, 9);
            Assert.True(model.PlayerModel.Properties.Health.Value < 250);
        }

        [Fact]
        public void LeavingThroughThePauseMenuEndsTheBattleAndTheEnemiesWalkAway()
        {
            startMission(0);
            // Eight seconds of walking leave the swordsmen still on the move, so a pause that
            // stops them shows in their position.
            walk(8);
            var swordsman = enemies("Melee_Swordsman")[0];
            var countdown = texts("BattlePanel/CountdownTimer");

            click("Canvas/BattlePanel/PauseBack/PauseButton");
            var x = swordsman.transform.position.x;
            // During the 50 paused frames neither the countdown nor the swordsman's position
            // changes.
            _host.Run("frames 50");
            Assert.Equal(countdown, texts("BattlePanel/CountdownTimer"));
            Assert.Equal(x, swordsman.transform.position.x);
            click("Canvas/BattlePanel/MenuButton");
            click("Canvas/BattlePanel/Menu/ThreeButtons/LeaveButton");
            click("Canvas/BattlePanel/LeaveWindow/NoButton");
            // Answering No closes only the leave window, and the menu stays open for the second
            // try.
            Assert.Null(GameObject.Find("Canvas/BattlePanel/LeaveWindow"));
            click("Canvas/BattlePanel/Menu/ThreeButtons/LeaveButton");
            click("Canvas/BattlePanel/LeaveWindow/YesButton");

            Assert.Null(GameObject.Find("Canvas/BattlePanel/CountdownTimer"));
            Assert.Null(GameObject.Find("Canvas/BattlePanel/Menu"));
            // Leaving while paused resets the time scale to 1, so later frames run at full speed.
            Assert.Equal(1f, Time.timeScale);
            // Leaving counts as a defeat with the same rewards and level but no waves, kills or
            // wounded.
            Assert.Equal("Поражение; 10; 20; 1; 0; 0; 0", result());
            // the enemies turned back to the spawn point and are gone there
            Assert.True(swordsman.transform.position.x < x);
            walk(15);
            Assert.Empty(enemies("Melee_Swordsman"));

            // the next battle runs with no pause caption
            startMission(0);
            _host.Run("frames 10");
            // The texts of the whole battle panel are only the countdown, so no pause caption
            // remains from the battle that was left.
            Assert.Equal("09:59", texts("BattlePanel"));
        }

        [Fact]
        public void TheBattleIsLostWhenTheCountdownEndsWhenTheTowerFallsAndWhenEveryFloorIsDeadThenNoHeroesMeansNoBattle()
        {
            var destroyed = 0;
            // This counts every TowerDestroyEvent across all four battles of this test.
            events.Subscribe<TowerDestroyEvent>(e => { destroyed++; return true; });
            var tower = scene<TowerControllerBehaviour>("Tower");

            // the countdown (cut short) runs out
            startMission(0);
            _host.Run("frames 60");
            Assert.Equal("09:58", texts("BattlePanel/CountdownTimer"));
            var countdown = member<GameTimer>(scene<BattlePanelBehaviour>("Canvas/BattlePanel"), "_countdownTimer");
            // The private _time of the countdown is set to 1.5 s, so the defeat comes within a few
            // frames instead of minutes.
            fieldOf(countdown, "_time").SetValue(countdown, 1.5f);
            _host.Run("frames 50");
            Assert.Equal("00:00", texts("BattlePanel/CountdownTimer"));
            _host.Run("frames 30");
            Assert.Null(GameObject.Find("Canvas/BattlePanel/CountdownTimer"));
            Assert.StartsWith("Поражение", result());

            // the tower falls to enemies nobody fights
            startMission(0);
            // Nobody is sent, so the enemies wear the tower down; this waits at most 80 s of 0.1 s
            // frames.
            walkUntil(() => destroyed == 1, 80);
            // The tower's health reads 250 again once it has fallen.
            Assert.Equal(250, model.PlayerModel.Properties.Health.Value);
            Assert.StartsWith("Поражение", result());
            // Taken while every floor still has its defenders; the third battle's result is
            // checked against this count.
            var floors = tower.GetFloorsWithCharacters().Count;

            // every floor's defenders fall (they start with 1 health)
            model.PlayerModel.Defenders.ForEach(d => d.Health = 1);
            startMission(0);
            walk(19);
            until(() => GameObject.Find("Canvas/BattlePanel/CountdownTimer") == null, 1000);
            // Losing every defender ends the battle without another TowerDestroyEvent.
            Assert.Equal(1, destroyed);
            // The last figure of the result equals the number of floors that had defenders.
            Assert.EndsWith("; " + floors, result());
            Assert.Empty(tower.GetFloorsWithCharacters());

            // with no heroes on the tower the trainer says so and no battle starts
            startMission(0);
            // typed one letter a frame; the rest stays in a transparent colour tag
            until(() => texts("TrainerMessage(Clone)").StartsWith("На башне нет ни одного героя! Расставь защитников по этажам в меню башни.<"), 300);
            Assert.Null(GameObject.Find("Canvas/BattlePanel/CountdownTimer"));
            click("Canvas/TrainerMessage(Clone)/Popup/CloseButton");
            Assert.Null(GameObject.Find("Canvas/TrainerMessage(Clone)"));
        }

        [Fact]
        public void AHitLosesThirtyPercentPerArmourPointLessItsPenetrationAnElementCountsByVulnerabilityAndEachShowsAsANumber()
        {
            // Five seconds put the first swordsmen and archers on the field, away from the floors,
            // before the hits are sent by hand.
            startMission(0);
            walk(5);
            var swordsman = enemies("Melee_Swordsman")[0];
            var archer = enemies("Ranged_Archer")[0];
            var hunter = GameObject.Find("Tower/BowFloor_1(Clone)/hunter(Clone)").GetComponent<CharacterBehaviour>();
            swordsman.Model.Resistance = new ResistanceDescription { Weapon = 2, Fire = 1.5f, Poison = 0.5f };
            var health = new List<int>();
            Action<CharacterBehaviour, object> hit = (target, by) =>
            {
                // The pattern match picks the event constructor for a weapon hit or for an impact.
                events.SendMessage(by is WeaponModel weapon ? new CharacterDamageInflictedEvent(target, weapon) : new CharacterDamageInflictedEvent(target, (ImpactModel)by));
                health.Add(target.Model.Health.Value);
                // hits of one element within 0.4 s would show as one number; a number lasts 3 s
                _host.Run("frames 22");
            };

            // Weapon armour 2 takes 30% a point: 10 becomes 4 (40 to 36); penetration 1 that lands
            // leaves armour 1, so 7 (to 29); a penetration chance of 0 keeps 4 (to 25).
            hit(swordsman, new WeaponModel { Damage = 10 });
            hit(swordsman, new WeaponModel { Damage = 10, ArmorPenetration = 1, ArmorPenetrationChance = 1 });
            hit(swordsman, new WeaponModel { Damage = 10, ArmorPenetration = 1, ArmorPenetrationChance = 0 });
            // Fire 8 times vulnerability 1.5 is 12 (to 13), poison 8 times 0.5 is 4 (to 9), and
            // fire 4 ignoring vulnerability stays 4 (to 5).
            hit(swordsman, new ImpactModel { Element = ESpecialDamageType.Fire, Value = 8 });
            hit(swordsman, new ImpactModel { Element = ESpecialDamageType.Poison, Value = 8 });
            hit(swordsman, new ImpactModel { Element = ESpecialDamageType.Fire, Value = 4, IgnoreVulnerability = true });
            Assert.Equal(new[] { 36, 29, 25, 13, 9, 5 }, health);
            // Armour 4 would take 120% of a hit, and the expected health shows such a hit does 0
            // damage rather than healing.
            swordsman.Model.Resistance.Weapon = 4;
            hit(swordsman, new WeaponModel { Damage = 10 });
            Assert.Equal(5, health.Last());
            // Each of the seven hits is 22 frames (0.44 s) apart, so each shows its own number,
            // including the 0.
            Assert.Equal(new[] { "4", "7", "4", "12", "4", "4", "0" }, damageNumbers());
            Assert.Equal(new[] { ESpecialDamageType.None, ESpecialDamageType.Fire, ESpecialDamageType.Poison },
                GameObject.Find("DamageNumbersCanvas").GetComponentsInChildren<DamageNumberBehaviour>().Select(n => n.DamageType).Distinct());

            // defenders take weapon hits only; an impact rolls on a hit the target survives
            hit(hunter, new ImpactModel { Element = ESpecialDamageType.Fire, Value = 8 });
            hit(hunter, new WeaponModel { Damage = 10 });
            var stunning = new WeaponModel { Damage = 10, Impact = new ImpactModel { Type = EImpactType.Stun, ApplyChance = 1, Duration = 2 } };
            // The archer survives the stunning hit at 20 and is stunned, while the swordsman at 5,
            // with its armour now 0, dies from the 10 damage and gets no stun.
            hit(archer, stunning);
            swordsman.Model.Resistance.Weapon = 0;
            hit(swordsman, stunning);
            Assert.Equal(new[] { 100, 90, 20, 0 }, health.Skip(7));
            Assert.True(archer.HasStunned());
            Assert.False(swordsman.HasStunned());
        }

        [Fact]
        public void APooledShotRollsItsOwnHitAndHoldsOneDeathHandlerAndAnArrowHurtsTheTowerOnceAsItStrikes()
        {
            var wave = backendWave(0, 0);
            wave.Squads.First(s => s.Kind == "Swordsman").Count = 0;
            // The first wave with its swordsmen removed, so only archers take the field.
            scene<WavesControllerBehaviour>("BattleZone").StartBattle(new Mission { Id = 1, Level = 1, Waves = new List<Wave> { wave } });
            walk(20);
            var balance = member<BalanceService>(model, "_balanceService");
            var time = member<TimeService>(scene<BattleZoneBehaviour>("BattleZone"), "_timeService");
            var archer = enemies("Ranged_Archer")[0];
            var musketeer = new CharacterView(GameObject.Find("Tower/RifleFloor_1(Clone)/musketeer(Clone)"), time);
            // Each call builds a new rifle model from the balance at level 1 with the accuracy
            // set: 1 hits every time, 0 never does.
            Func<float, WeaponModel> rifle = accuracy => { var r = balance.GetWeaponModel("rifle-1", 1); r.Accuracy = accuracy; return r; };
            // The count of CharacterDeadEvent handlers in the event service's private subscription
            // dictionary, whose entry is cast to Array.
            Func<int> deathHandlers = () => ((Array)((System.Collections.IDictionary)member<object>(events, "_subscriptions"))[typeof(CharacterDeadEvent)]).Length;

            // a sure shot hits; the same pooled bullet then fired by a rifle that cannot hit misses
            events.SendMessage(new ShotEvent(rifle(1), musketeer, archer.gameObject));
            _host.Run("frames 50");
            // The sure shot leaves the archer at 16.
            Assert.Equal(16, archer.Model.Health.Value);
            var handlers = deathHandlers();
            events.SendMessage(new ShotEvent(rifle(0), musketeer, archer.gameObject));
            _host.Run("frames 50");
            Assert.Equal(16, archer.Model.Health.Value);
            // The second, missing shot leaves health and the death-handler count as they were, so
            // reusing the pooled bullet added no handler.
            Assert.Equal(handlers, deathHandlers());

            // an archer's arrow that damages the tower too does so once, as it strikes a defender
            var arrow = balance.GetEnemyModel(new EnemyDescriptor(EEnemyRace.Human, EEnemyType.Ranged, "Archer", 1)).Weapon;
            // The archer's arrow gets 5 tower damage for this shot only.
            arrow.TowerDamage = 5;
            var hunter = GameObject.Find("Tower/BowFloor_1(Clone)/hunter(Clone)");
            events.SendMessage(new ShotEvent(arrow, new CharacterView(archer.gameObject, time), hunter));
            _host.Run("frames 100");
            // 100 frames later the tower has lost exactly 5 of its 250, so the arrow struck it
            // once.
            Assert.Equal(245, model.PlayerModel.Properties.Health.Value);
        }

        [Fact]
        public void AnEnemySentWalkingKeepsWalkingWhenTheDefenderItAttackedDies()
        {
            startMission(0);
            walk(20);
            var archer = enemies("Ranged_Archer")[0];
            var hunter = GameObject.Find("Tower/BowFloor_1(Clone)/hunter(Clone)").GetComponent<CharacterBehaviour>();
            // The archer is set on the hunter, then sent 150 units to the left while that attack
            // is under way.
            archer.Attack(hunter.gameObject);
            _host.Run("frames 1");
            archer.Move(archer.transform.position - new Vector3(150, 0, 0));
            _host.Run("frames 1");
            var x = archer.transform.position.x;

            events.SendMessage(new CharacterDamageInflictedEvent(hunter, new WeaponModel { Damage = 1000 }));
            _host.Run("frames 10");
            Assert.True(archer.IsMoving());
            // After the hunter is killed, the archer is still moving and further left.
            Assert.True(archer.transform.position.x < x);
        }

        [Fact]
        public void ImpactsBurnSlowStunHealAndBoostForTheirTimeAndAllEndWithTheBattle()
        {
            startMission(0);
            walk(10);
            var impacts = member<ImpactManager>(scene<BattleZoneBehaviour>("BattleZone"), "_impactManager");
            var balance = member<BalanceService>(model, "_balanceService");
            // the game's own impacts: the mortars' fire and ice, the ballista's stun, the priest's heal, the spearman's boost
            var fire = balance.GetWeaponModel("mortar-1", 1).Impact;
            var ice = balance.GetWeaponModel("mortar-2", 1).Impact;
            var stun = balance.GetWeaponModel("ballista-1", 1).Impact;
            var heal = balance.GetEnemyModel(new EnemyDescriptor(EEnemyRace.Human, EEnemyType.Support, "Priest", 1)).Impact;
            var boost = balance.GetEnemyModel(new EnemyDescriptor(EEnemyRace.Human, EEnemyType.Melee, "Spearman", 1)).Impact;
            var swordsmen = enemies("Melee_Swordsman");
            var archers = enemies("Ranged_Archer");
            // Sector 1 holds the swordsmen's squad and sector 2 the archers', read from each
            // sector's private _squad.
            var swordsmenSquad = member<SquadController>(scene<BattleZoneSectorBehaviour>("BattleZone/Sector1"), "_squad");
            var archersSquad = member<SquadController>(scene<BattleZoneSectorBehaviour>("BattleZone/Sector2"), "_squad");
            Action castAll = () =>
            {
                impacts.ElementalCast(fire, swordsmen[0]);
                impacts.ElementalCast(ice, swordsmen[1]);
                impacts.SingleCast(stun, archers[0]);
                impacts.Cast(heal, new List<SquadController> { archersSquad });
                impacts.Cast(boost, new List<SquadController> { swordsmenSquad });
            };
            // In order: first swordsman's health and flame effects, second swordsman's speed and
            // animator speed, first archer stunned, second archer's health, every swordsman's
            // attack cooldown, and the squad impact icons in the zone.
            Func<string> state = () => string.Join(" ", swordsmen[0].Model.Health.Value, swordsmen[0].GetComponentsInChildren<EffectRepeatScript>().Length,
                number(swordsmen[1].Model.Speed), number(swordsmen[1].GetComponent<Animator>().speed), archers[0].HasStunned(),
                archers[1].Model.Health.Value, string.Join(",", swordsmen.Select(s => number(((EnemyModel)s.Model).Weapon.Cooldown))),
                GameObject.Find("BattleZone").GetComponentsInChildren<SquadImpactIcon>().Length);

            // fire 3 a second for 3 s with its flames, ice slows by 0.3 for 3 s, a stun of 1.5 s,
            // a heal of 4 a second for 6 s and a 5 s boost to one attack a second, with their icons
            archers[1].Model.Health.Value = 10;
            castAll();
            var x = archers[0].transform.position.x;
            // At 1.2 s: one fire tick of 3 (40 to 37), ice slows 1.2 to 0.84 with the animator at
            // 0.7, the stun holds, one heal of 4 (10 to 14), and cooldowns are boosted from 1.5 to
            // 1.
            _host.Run("frames 60");
            Assert.Equal("37 1 0.84 0.7 True 14 1,1,1 2", state());
            Assert.Equal(x, archers[0].transform.position.x);
            // At 4.5 s the flames, ice and stun are over and the heal has reached 26; the stunned
            // archer has moved again.
            _host.Run("frames 165");
            Assert.Equal("34 0 1.2 1 False 26 1,1,1 2", state());
            Assert.True(archers[0].transform.position.x > x);
            // At 6.5 s the heal has stopped at 30, the boost has ended, and both squad icons are
            // gone.
            _host.Run("frames 100");
            Assert.Equal("34 0 1.2 1 False 30 1.5,1.5,1.5 0", state());

            // cast again, then the battle ends: everything stops at once
            archers[1].Model.Health.Value = 10;
            castAll();
            _host.Run("frames 1");
            Assert.Equal("34 1 0.84 0.7 True 10 1,1,1 2", state());
            click("Canvas/BattlePanel/PauseBack/PauseButton");
            click("Canvas/BattlePanel/MenuButton");
            click("Canvas/BattlePanel/Menu/ThreeButtons/LeaveButton");
            click("Canvas/BattlePanel/LeaveWindow/YesButton");
            // Sixty frames after leaving, every impact from the second cast has ended, with the
            // heal still at 10.
            _host.Run("frames 60");
            Assert.Equal("34 0 1.2 1 False 10 1.5,1.5,1.5 0", state());
        }

        [Fact]
        public void TheCatapultOfTheThirdMissionsSecondWaveThrowsFromItsLaneAndItsStoneHitsAFloorsDefenderAndTheTower()
        {
            var wave = backendWave(2, 1);
            // the swordsmen would take the tower before the catapult is in place
            wave.Squads.First(s => s.Kind == "Swordsman").Count = 0;
            // Level 3 scales the wave, and the mission Id is set to 3 as well.
            scene<WavesControllerBehaviour>("BattleZone").StartBattle(new Mission { Id = 3, Level = 3, Waves = new List<Wave> { wave } });
            GameObject thrownAt = null;
            events.Subscribe<ShotEvent>(e => { thrownAt = e.Target; return true; });
            // This waits, at most 45 s, for the catapult's first throw and keeps the GameObject it
            // aimed at.
            walkUntil(() => thrownAt != null, 45);
            Assert.Equal("Catapult", scene<BattleZoneSectorBehaviour>("BattleZone/Sector3").Squad.GetModel().Kind);

            var defenders = scene<TowerControllerBehaviour>("Tower").GetAllFloors()
                .SelectMany(f => f.GetComponent<DefenceZoneBehaviour>().GetAttachedCharacters().Select(c => (floor: f, model: c.GetComponent<CharacterBehaviour>().Model))).ToList();
            Func<List<string>> hurt = () => defenders.Where(d => d.model.Health.Value < d.model.Health.MaxValue)
                .Select(d => d.floor.name + " " + (d.model.Health.MaxValue - d.model.Health.Value)).ToList();
            // Damage comes only when the stone lands, which can be some frames after the throw
            // event.
            until(() => hurt().Any(), 100);
            // level 3 doubles the stone's 12 damage and 15 tower damage
            Assert.Equal(new[] { thrownAt.name + " 24" }, hurt());
            // The tower takes the doubled 15 tower damage: 250 less 30 is 220.
            Assert.Equal(220, model.PlayerModel.Properties.Health.Value);
        }
    }
}
