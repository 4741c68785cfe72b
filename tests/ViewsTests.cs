/*
 * Drives the example game end to end as a player would, through Host commands ("click", "tap",
 * "frames") and EventSystem.Click, then reads results from the scene hierarchy and the player
 * model. SceneTests gives each test instance its own persistentDataPath, starts the host and runs
 * 150 frames before any test body runs. Its helpers find windows under Canvas, join their visible
 * texts, and use reflection to reach private services and managers. ViewsTests covers settings,
 * tactical-pause spells, the tower menu and roster, the barracks, upgrades, the camp and the
 * market. Each test relies on the starting state that this setup produces.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.Zones;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A fresh game in the example's scene, started and loaded, with what the tests read of it.</summary>
    public abstract class SceneTests : IDisposable
    {
        protected readonly Host _host;

        protected SceneTests()
        {
            // A unique folder per instance keeps one test's saved data out of the next test's
            // game.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid());
            _host = new Host(false, false, true);
            // The 150 frames let the scene start and load before a test clicks anything.
            _host.Run("frames 150");
        }

        public virtual void Dispose()
        {
            _host.Dispose();
            // Cleared after the host is disposed, so nothing the host still writes lands outside
            // the test folder.
            Application.persistentDataPath = null;
        }

        protected void click(string path)
        {
            // Run returns whether the command succeeded, for example whether the click reached an
            // object at that path; the path doubles as the failure message.
            Assert.True(_host.Run("click " + path), path);
        }

        /// <summary>The window's texts; none may be a missing key.</summary>
        protected static string texts(string window)
        {
            var go = GameObject.Find("Canvas/" + window);
            Assert.NotNull(go);
            // Empty texts are dropped and the rest are joined with "; ", which is why the expected
            // strings in the tests use that separator.
            var texts = go.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t != "").ToList();
            // A text that starts with "[" counts as an unresolved localisation key and fails the
            // test.
            Assert.DoesNotContain(texts, t => t.StartsWith("["));
            return string.Join("; ", texts);
        }

        protected static T read<T>(object owner, string name)
        {
            // Reads a private instance field by name; a missing field makes GetField return null,
            // and calling GetValue then throws, and a wrong T fails the cast.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>The game's model service, as the spells panel holds it.</summary>
        protected static GameModelService game
        {
            // Works only while Canvas/SpellsPanel exists, since the model service is taken from
            // that panel's private field.
            get { return read<GameModelService>(GameObject.Find("Canvas/SpellsPanel").GetComponent<SpellsPanelBehaviour>(), "_gameModelService"); }
        }

        protected static PlayerModel player
        {
            get { return game.PlayerModel; }
        }
    }

    /// <summary>The jobs of the windows and the spells, run in the example as a player would.</summary>
    public class ViewsTests : SceneTests
    {
        [Fact]
        public void SettingsShowTheirLabelsAndCloseByBack()
        {
            click("Canvas/MainUi/SettingsButton");
            Assert.Equal("Настройки; Звуки; Музыка", texts("Settings(Clone)"));
            click("Canvas/Settings(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/Settings(Clone)"));
        }

        [Fact]
        public void SpellsQueuedInTheTacticalPauseAreCastOnResumeThenCoolDownAndRunOut()
        {
            // Opens the map, picks the mission and starts it; the 180 frames let the battle begin
            // so sector 6 has enemies.
            click("Canvas/MainUi/MapButton");
            click("Canvas/MissionsMap/Map/Objects/MissionTemplate(Clone)");
            click("Canvas/MissionsMap/Map/Info/StartButton");
            _host.Run("frames 180");
            var sector = GameObject.Find("BattleZone/Sector6").GetComponent<BattleZoneSectorBehaviour>();
            var enemies = sector.GetEnemies().Select(e => e.GetComponent<CharacterBehaviour>().Model).ToList();
            Assert.NotEmpty(enemies);
            var spells = GameObject.Find("Canvas/SpellsPanel").GetComponent<SpellsPanelBehaviour>().Spells;
            var tower = player.Properties.Health;
            tower.Value = 150; // as if the tower had lost 100 to the enemies

            // The pause button enters the tactical pause; spells pressed now are queued, Spell1
            // aimed at the bow floor and Spell2 at sector 6.
            click("Canvas/BattlePanel/PauseBack/PauseButton");
            click("Canvas/SpellsPanel/Spell0");
            click("Canvas/SpellsPanel/Spell1");
            Assert.True(_host.Run("tap Tower/BowFloor_1(Clone)/BowFloorSelector"));
            click("Canvas/SpellsPanel/Spell2");
            Assert.True(_host.Run("tap BattleZone/Sector6"));
            _host.Run("frames 50");
            // Queued spells have not spent their charges yet, and the tower's health is untouched
            // until the game resumes.
            Assert.Equal(new[] { 2, 3, 1 }, spells.Take(3).Select(s => s.PersistentModel.Count));
            Assert.NotNull(sector.transform.Find("TacticalPauseSpell(Clone)"));
            Assert.Equal(150, tower.Value);

            // Resuming casts the queue: each of the three counts drops by one, from {2, 3, 1} to
            // {1, 2, 0}, and all three slots go on cooldown.
            click("Canvas/BattlePanel/PauseBack/PauseButton");
            Assert.Equal(new[] { 1, 2, 0 }, spells.Take(3).Select(s => s.PersistentModel.Count));
            Assert.All(spells.Take(3), s => Assert.True(s.OnCooldown));
            Assert.Null(sector.transform.Find("TacticalPauseSpell(Clone)"));
            // The heal raises the tower from 150 to 210, and its effect appears under the bow
            // floor.
            Assert.Equal(210, tower.Value);
            Assert.NotNull(GameObject.Find("Tower/BowFloor_1(Clone)").GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name.StartsWith("healheroes")));
            _host.Run("frames 60");
            // After 60 frames every enemy that was in sector 6 has taken damage.
            Assert.All(enemies, e => Assert.True(e.Health.Value < e.Health.MaxValue));

            // on cooldown, and with no charge left, a slot ignores the press
            click("Canvas/SpellsPanel/Spell0");
            click("Canvas/SpellsPanel/Spell2");
            // Neither press changed the counts or the tower's health.
            Assert.Equal(new[] { 1, 2, 0 }, spells.Take(3).Select(s => s.PersistentModel.Count));
            Assert.Equal(210, tower.Value);
        }

        [Fact]
        public void TheTowerMenuAssignsThroughTheRosterAndKeepsTheAssignmentOnLeaving()
        {
            click("Canvas/MainUi/TowerMenuButton");
            _host.Run("frames 2");
            var menu = GameObject.Find("Canvas/Menu(Clone)").transform;
            // The first counter is the number of assigned defenders out of the limit; assigning
            // the ranger below takes it from 4 / 8 to 5 / 8.
            Assert.Contains("4 / 8; 3 / 3", texts("Menu(Clone)"));
            // The cards are counted as direct children of the menu: 4 weapon, 4 defender and 3
            // spell cards.
            Assert.Equal(new[] { 4, 4, 3 }, new[] { "WeaponCard(Clone)", "DefenderCard(Clone)", "SpellCard(Clone)" }.Select(n => menu.Cast<Transform>().Count(t => t.name == n)));

            // an empty cell of the bow floor: the roster offers the heroes, the ranger takes the cell
            click("Canvas/Menu(Clone)/DefendersGrid/TowerDefenderEmptySlotOnBowFloor");
            _host.Run("frames 2");
            Assert.StartsWith("Выбери героя", texts("Roster(Clone)"));
            click("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content/DefenderRosterCardReady");
            var ranger = player.Defenders.Single(d => d.Kind == "ranger").Id;
            // The ranger lands in slot 1 of the bow zone's AssignedDefenders.
            Assert.Equal(ranger, player.TowerZones.Single(z => z.ZoneType == Assets.Scripts.Models.Enums.EZoneType.Bow).AssignedDefenders[1]);
            Assert.Contains("5 / 8", texts("Menu(Clone)"));

            // a spell card: the roster offers the spells, one already assigned is refused
            click("Canvas/Menu(Clone)/SpellCard(Clone)");
            _host.Run("frames 2");
            Assert.StartsWith("Выбери заклинание", texts("Roster(Clone)"));
            click("Canvas/Roster(Clone)/TabControl/MagicRosterTab(Clone)/Content/SpellRosterCard(Clone)");
            // Picking a spell already assigned leaves the roster open, so it has to be closed by
            // its back button.
            Assert.NotNull(GameObject.Find("Canvas/Roster(Clone)"));
            click("Canvas/Roster(Clone)/BackButton");

            // a weapon card: the roster offers the floor's own weapons only
            var bowCard = menu.Cast<Transform>().Single(t => t.name == "WeaponCard(Clone)" && t.position == menu.Find("WeaponsGrid").GetChild(3).position);
            Assert.True(EventSystem.Click(bowCard.gameObject));
            _host.Run("frames 3");
            Assert.StartsWith("Выбери оружие", texts("Roster(Clone)"));
            // Exactly one card in the weapons tab is enabled, the floor's own weapon.
            Assert.Single(GameObject.Find("Canvas/Roster(Clone)/TabControl/WeaponsRosterTab(Clone)/Content").GetComponentsInChildren<Assets.Scripts.UI.TowerMenu.WeaponCardBehaviour>(), c => c.Enabled);
            click("Canvas/Roster(Clone)/TabControl/WeaponsRosterTab(Clone)/Content/WeaponCard(Clone)");
            Assert.Equal("bow-1", player.TowerZones.Single(z => z.ZoneType == Assets.Scripts.Models.Enums.EZoneType.Bow).AssignedWeapon);

            click("Canvas/Menu(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/Menu(Clone)"));
            _host.Run("frames 2");
            // After the menu closes and two frames run, the bow floor shows two characters, so the
            // assignment survived leaving the menu.
            Assert.Equal(2, GameObject.Find("Tower/BowFloor_1(Clone)").GetComponentsInChildren<CharacterBehaviour>().Length);
        }

        [Fact]
        public void TheBarracksBrowseTheirTabsAndAskTheBackendToHealAndRecharge()
        {
            click("Canvas/MainUi/RosterButton");
            _host.Run("frames 2");
            Assert.StartsWith("Казарма: герои", texts("Roster(Clone)"));
            click("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content/DefenderRosterCardDamaged");
            Assert.Contains("Ветеран; Уровень 1", texts("DefenderInfo(Clone)"));
            Assert.Contains("60 / 150", texts("DefenderInfo(Clone)"));
            // The heal costs 4 scrolls, shown on the button.
            Assert.Equal("4", GameObject.Find("Canvas/DefenderInfo(Clone)/HealButton/Scrolls").GetComponent<Text>().text);
            // the test backend answers the heal with nothing: the healing clock restarts, the player keeps the scrolls, the defender the wounds
            var defenders = read<Assets.Scripts.Managers.DefendersManager>(GameObject.Find("Canvas/DefenderInfo(Clone)").GetComponent<Assets.Scripts.UI.TowerMenu.DefenderInfoBehaviour>(), "_defendersManager");
            var asked = defenders.LastUpdated;
            click("Canvas/DefenderInfo(Clone)/HealButton");
            // A later LastUpdated shows the heal request went out, even though nothing else
            // changes.
            Assert.True(defenders.LastUpdated > asked);
            Assert.Contains("60 / 150", texts("DefenderInfo(Clone)"));
            Assert.Equal(12, player.Properties.Scrolls);
            click("Canvas/DefenderInfo(Clone)/BackButton");

            // Each flag switches the roster to another tab; two frames let it rebuild before its
            // texts are read.
            click("Canvas/Roster(Clone)/WeaponsFlag");
            _host.Run("frames 2");
            Assert.StartsWith("Казарма: оружие", texts("Roster(Clone)"));
            click("Canvas/Roster(Clone)/TabControl/WeaponsRosterTab(Clone)/Content/UpgradeWeaponCardReady");
            Assert.Contains("Охотничий лук", texts("WeaponInfo(Clone)"));
            click("Canvas/WeaponInfo(Clone)/BackButton");

            click("Canvas/Roster(Clone)/MagicFlag");
            _host.Run("frames 2");
            Assert.StartsWith("Казарма: заклинания", texts("Roster(Clone)"));
            click("Canvas/Roster(Clone)/TabControl/MagicRosterTab(Clone)/Content/SpellRosterCardLowAmount");
            Assert.Contains("Ядовитый туман", texts("SpellInfo(Clone)"));
            // The spell shows 1 of 3 charges before and after the recharge request.
            Assert.Contains("1/3", texts("SpellInfo(Clone)"));
            var spells = read<Assets.Scripts.Managers.SpellManager>(GameObject.Find("Canvas/SpellInfo(Clone)").GetComponent<Assets.Scripts.UI.TowerMenu.SpellInfoBehaviour>(), "_spellManager");
            asked = spells.LastUpdated;
            click("Canvas/SpellInfo(Clone)/RechargeButton");
            // As with the heal, only LastUpdated moves; the charges and the 12 scrolls stay.
            Assert.True(spells.LastUpdated > asked);
            Assert.Contains("1/3", texts("SpellInfo(Clone)"));
            Assert.Equal(12, player.Properties.Scrolls);
            click("Canvas/SpellInfo(Clone)/BackButton");
            click("Canvas/Roster(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/Roster(Clone)"));
        }

        [Fact]
        public void TheTowerUpgradesForItsPriceAndTheUpgradeWindowsAskTheBackend()
        {
            click("Canvas/MainUi/TowerMenuButton");
            _host.Run("frames 2");
            click("Canvas/Menu(Clone)/UpgradeButton");
            Assert.Contains("Улучшение башни до уровня 2; Уровень башни 1", texts("Building(Clone)"));
            // The window shows the tower's health of 250 and the 100 the upgrade adds.
            Assert.Contains("250 <color=#00ff00ff>(+100)</color>", texts("Building(Clone)"));
            click("Canvas/Building(Clone)/UpgradeButton");
            // After the upgrade: level 2, 116 gold, max health 350, 10 defenders and 4 spells
            // allowed.
            Assert.Equal(new[] { 2, 116, 350, 10, 4 }, new[] { player.Properties.Level, player.Properties.Gold, player.Properties.Health.MaxValue, player.Properties.MaxDefenders, player.Properties.MaxSpells });
            Assert.Equal("116", GameObject.Find("Canvas/MainUi/ResourcesBar/Gold").GetComponent<Text>().text);
            // level 3 asks 120 gold and 5 scrolls: with 116 gold the button does nothing
            Assert.Contains("Улучшение башни до уровня 3; Уровень башни 2", texts("Building(Clone)"));
            // The enabled RedFon image marks the button as unaffordable.
            Assert.True(GameObject.Find("Canvas/Building(Clone)/UpgradeButton/RedFon").GetComponent<Image>().enabled);
            click("Canvas/Building(Clone)/UpgradeButton");
            Assert.Equal(2, player.Properties.Level);
            click("Canvas/Building(Clone)/BackButton");
            // The tower menu's counters now show the new limits of 10 defenders and 4 spells.
            Assert.Contains("4 / 10; 3 / 4", texts("Menu(Clone)"));

            // with 500 gold and 30 scrolls it goes to 3 and then to its last level, 4 (300 gold and 15 scrolls)
            player.Properties.Gold = 500;
            player.Properties.Scrolls = 30;
            click("Canvas/Menu(Clone)/UpgradeButton");
            click("Canvas/Building(Clone)/UpgradeButton");
            Assert.Contains("Улучшение башни до уровня 4; Уровень башни 3", texts("Building(Clone)"));
            click("Canvas/Building(Clone)/UpgradeButton");
            // Worked through: gold 500 - 120 - 300 = 80 and scrolls 30 - 5 - 15 = 10, with max
            // health 600 at level 4.
            Assert.Equal(new[] { 4, 80, 10, 600 }, new[] { player.Properties.Level, player.Properties.Gold, player.Properties.Scrolls, player.Properties.Health.MaxValue });
            // At level 4 the window reports the highest level instead of offering another upgrade.
            Assert.Contains("Башня достигла наибольшего уровня; Уровень башни 4", texts("Building(Clone)"));
            click("Canvas/Building(Clone)/BackButton");
            click("Canvas/Menu(Clone)/BackButton");

            click("Canvas/MainUi/RosterButton");
            _host.Run("frames 2");
            click("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content/DefenderRosterCard(Clone)");
            click("Canvas/DefenderInfo(Clone)/UpgradeButton");
            Assert.Contains("Охотник: улучшение до уровня 2", texts("UpgradeDefender(Clone)"));
            // Upgrading the hunter to level 2 costs 40 gold, and the button is enabled.
            Assert.Equal("40", GameObject.Find("Canvas/UpgradeDefender(Clone)/Price/Gold").GetComponent<Text>().text);
            Assert.True(GameObject.Find("Canvas/UpgradeDefender(Clone)/UpgradeButton").GetComponent<Button>().enabled);
            // the test backend answers the upgrade with nothing: the level and the gold stay
            click("Canvas/UpgradeDefender(Clone)/UpgradeButton");
            Assert.Equal(1, player.Defenders.Single(d => d.Kind == "hunter").UpgradeLevel);
            Assert.Equal(80, player.Properties.Gold);
        }

        [Fact]
        public void TheCampSellsWhatThePlayerLacksForTwoTapsAndRefusesLockedCards()
        {
            click("Canvas/MainUi/CampButton");
            _host.Run("frames 2");
            // Each catalog card shows a defender's name and its two prices; the paladin's card
            // instead shows the tower level it needs.
            Assert.Contains("Монах; 40; 10", texts("Shop(Clone)"));
            Assert.Contains("Паладин; Доступно с уровня башни 3", texts("Shop(Clone)"));
            var catalog = GameObject.Find("Canvas/Shop(Clone)/Scroll/DefendersCatalog").transform;
            Assert.Equal(2, catalog.childCount);

            // The first tap only selects the card and shows the hire label; the second tap buys,
            // and 70 frames let the purchase finish.
            click("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            Assert.Contains("Нанять", texts("Shop(Clone)"));
            click("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            _host.Run("frames 70");
            Assert.Contains(player.Defenders, d => d.Kind == "monk");
            // After the purchase the player has 110 gold and 20 food.
            Assert.Equal(new[] { 110, 20 }, new[] { player.Properties.Gold, player.Properties.Food });
            // The bought defender's card is hidden from the catalog.
            Assert.False(catalog.GetChild(0).gameObject.activeSelf);
            // The header texts show the camp's title and description followed by gold, food and
            // scrolls.
            Assert.StartsWith("Лагерь; Найми новых героев для защиты башни.; 110; 20; 12", texts("Shop(Clone)"));

            // the paladin's card is locked: taps leave it without the proof
            var paladin = catalog.GetChild(1).gameObject;
            Assert.True(EventSystem.Click(paladin));
            Assert.True(EventSystem.Click(paladin));
            _host.Run("frames 70");
            // Two taps on the locked card hire nobody.
            Assert.DoesNotContain(player.Defenders, d => d.Kind == "paladin");

            click("Canvas/Shop(Clone)/Tabs/WeaponsFlag");
            _host.Run("frames 2");
            // The weapons tab lists four cards.
            Assert.Equal(4, GameObject.Find("Canvas/Shop(Clone)/Scroll/WeaponsCatalog").transform.childCount);
            click("Canvas/Shop(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/Shop(Clone)"));
        }

        [Fact]
        public void TheMarketSellsBundlesOnTwoTabsThroughTheBackend()
        {
            click("Canvas/MainUi/ShopButton");
            _host.Run("frames 2");
            // The gold bundle card shows its name and two figures, the first being 100.
            Assert.Contains("Мешочек золота; 100; 2", texts("ResourcesShop(Clone)"));
            click("Canvas/ResourcesShop(Clone)/Scroll/ResourcesCatalog/ResourcesShopCard(Clone)");
            _host.Run("frames 70");
            // After buying and waiting 70 frames: 150 gold, 30 food and 12 scrolls.
            Assert.Equal(new[] { 150, 30, 12 }, new[] { player.Properties.Gold, player.Properties.Food, player.Properties.Scrolls });

            click("Canvas/ResourcesShop(Clone)/Tabs/ScrollsFlag");
            Assert.Contains("Купи свитки.", texts("ResourcesShop(Clone)"));
            // The scrolls tab shows its own prompt and a bundle card.
            Assert.Contains("Стопка свитков; 10; 75", texts("ResourcesShop(Clone)"));
            click("Canvas/ResourcesShop(Clone)/Scroll/ScrollsCatalog/ResourcesShopCard(Clone)");
            _host.Run("frames 70");
            // Buying the scroll bundle leaves the player's scrolls at 12.
            Assert.Equal(12, player.Properties.Scrolls);
            click("Canvas/ResourcesShop(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/ResourcesShop(Clone)"));
        }
    }
}
