using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The windows' views, opened from their jobs in the example as a player would.</summary>
    public class ViewsTests : IDisposable
    {
        private readonly Host _host;

        public ViewsTests()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "views-" + Guid.NewGuid());
            _host = new Host(false, false, true);
            _host.Run("frames 150");
        }

        public void Dispose()
        {
            _host.Dispose();
            Application.persistentDataPath = null;
        }

        private void click(string path)
        {
            Assert.True(_host.Run("click " + path), path);
        }

        /// <summary>The window's texts; none may be a missing key.</summary>
        private string texts(string window)
        {
            var go = GameObject.Find("Canvas/" + window);
            Assert.NotNull(go);
            var texts = go.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t != "").ToList();
            Assert.DoesNotContain(texts, t => t.StartsWith("["));
            return string.Join("; ", texts);
        }

        [Fact]
        public void SettingsShowTheirLabelsAndCloseByBack()
        {
            click("Canvas/MainUi/SettingsButton");
            Assert.Equal("Настройки; Звуки; Музыка", texts("Settings(Clone)"));
            click("Canvas/Settings(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/Settings(Clone)"));
        }

        [Fact]
        public void TheCampSellsWhatThePlayerLacksAndTheCardAsksForProofTheBackgroundTakesItBack()
        {
            click("Canvas/MainUi/CampButton");
            _host.Run("frames 2");
            Assert.Contains("Монах; 40; 10", texts("Shop(Clone)"));
            Assert.Contains("Паладин; Доступно с уровня башни 3", texts("Shop(Clone)"));
            Assert.Equal(0f, Time.timeScale);

            click("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            Assert.True(GameObject.Find("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot/Purchase/Proof").activeInHierarchy);
            Assert.Contains("Нанять", texts("Shop(Clone)"));
            click("Canvas/Shop(Clone)/Background");
            Assert.Null(GameObject.Find("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot/Purchase"));

            click("Canvas/Shop(Clone)/Tabs/MagicFlag");
            Assert.Contains("Изучи новые заклинания.", texts("Shop(Clone)"));
            click("Canvas/Shop(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/Shop(Clone)"));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void TheMarketShowsBundlesOnTwoTabs()
        {
            click("Canvas/MainUi/ShopButton");
            _host.Run("frames 2");
            Assert.Contains("Мешочек золота; 100; 2", texts("ResourcesShop(Clone)"));
            click("Canvas/ResourcesShop(Clone)/Tabs/ScrollsFlag");
            Assert.Contains("Купи свитки.", texts("ResourcesShop(Clone)"));
            Assert.Contains("Стопка свитков; 10; 75", texts("ResourcesShop(Clone)"));
            click("Canvas/ResourcesShop(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/ResourcesShop(Clone)"));
        }

        [Fact]
        public void TheBarracksSwitchTabsByTheirFlagsAndOpenEachInfoAndUpgradeWindow()
        {
            click("Canvas/MainUi/RosterButton");
            _host.Run("frames 2");
            Assert.StartsWith("Казарма: герои", texts("Roster(Clone)"));
            click("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content/DefenderRosterCardDamaged");
            Assert.Contains("Ветеран; Уровень 1", texts("DefenderInfo(Clone)"));
            Assert.Contains("60 / 150", texts("DefenderInfo(Clone)"));
            click("Canvas/DefenderInfo(Clone)/UpgradeButton");
            Assert.Contains("Ветеран: улучшение до уровня 2", texts("UpgradeDefender(Clone)"));
            click("Canvas/UpgradeDefender(Clone)/BackButton");
            click("Canvas/DefenderInfo(Clone)/BackButton");

            // the tab flags are clicked through their EventTrigger (RosterBehaviour switches those on and off)
            Assert.True(EventTrigger.Raise(GameObject.Find("Canvas/Roster(Clone)/WeaponsFlag"), EventTriggerType.PointerClick));
            _host.Run("frames 2");
            Assert.StartsWith("Казарма: оружие", texts("Roster(Clone)"));
            click("Canvas/Roster(Clone)/TabControl/WeaponsRosterTab(Clone)/Content/UpgradeWeaponCardReady");
            Assert.Contains("Охотничий лук", texts("WeaponInfo(Clone)"));
            click("Canvas/WeaponInfo(Clone)/UpgradeButton");
            Assert.Contains("Охотничий лук: улучшение до уровня 2", texts("UpgradeWeapon(Clone)"));
            click("Canvas/UpgradeWeapon(Clone)/BackButton");
            click("Canvas/WeaponInfo(Clone)/BackButton");

            Assert.True(EventTrigger.Raise(GameObject.Find("Canvas/Roster(Clone)/MagicFlag"), EventTriggerType.PointerClick));
            _host.Run("frames 2");
            click("Canvas/Roster(Clone)/TabControl/MagicRosterTab(Clone)/Content/SpellRosterCardLowAmount");
            Assert.Contains("Ядовитый туман", texts("SpellInfo(Clone)"));
            Assert.Contains("1/3", texts("SpellInfo(Clone)"));
            click("Canvas/SpellInfo(Clone)/UpgradeButton");
            Assert.Contains("Ядовитый туман: улучшение до уровня 2", texts("UpgradeSpell(Clone)"));
            click("Canvas/UpgradeSpell(Clone)/BackButton");
            click("Canvas/SpellInfo(Clone)/BackButton");
            click("Canvas/Roster(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/Roster(Clone)"));
        }

        [Fact]
        public void TheTowerMenuOpensTheBuildingAndTheRosterAndACardDraggedOnTheBinLeavesItsFloor()
        {
            click("Canvas/MainUi/TowerMenuButton");
            _host.Run("frames 2");
            Assert.Contains("4 / 8", texts("Menu(Clone)"));

            click("Canvas/Menu(Clone)/UpgradeButton");
            Assert.Contains("Улучшение башни до уровня 2", texts("Building(Clone)"));
            click("Canvas/Building(Clone)/BackButton");

            click("Canvas/Menu(Clone)/DefendersGrid/DefenderSlot(Clone)");
            _host.Run("frames 2");
            Assert.StartsWith("Выбери героя", texts("Roster(Clone)"));
            click("Canvas/Roster(Clone)/BackButton");

            // drag and drop: the card follows the pointer out of its drag area onto the bin
            var menu = GameObject.Find("Canvas/Menu(Clone)").transform;
            var card = menu.Find("DefenderCard(Clone)").gameObject;
            Input.mousePosition = card.transform.position;
            Assert.True(EventTrigger.Raise(card, EventTriggerType.PointerDown));
            _host.Run("frames 1");
            Input.mousePosition = menu.Find("DeleteBin").position;
            _host.Run("frames 20");
            Assert.True(EventTrigger.Raise(card, EventTriggerType.PointerUp));
            _host.Run("frames 1");
            Assert.True(card == null);
            Assert.Contains("3 / 8", texts("Menu(Clone)"));
        }
    }
}
