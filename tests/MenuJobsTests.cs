/*
 * Drives the example scene through clicks, drags, taps, frame runs and direct EventSystem clicks.
 * It covers the tower menu's cards, buying and casting spells, backend errors and granted answers
 * in the info and upgrade windows, a retried save, a tower upgrade that opens a floor, and market
 * and camp purchases. Backends are swapped by reflection: use writes a manager's private
 * _backendClient field, and answering installs an Answers proxy. The proxy's Replies decide which
 * backend calls ever call back, and with what arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Managers;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Server;
using Assets.Scripts.Services;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.UI.Shop;
using Assets.Scripts.UI.TowerMenu;
using Assets.Scripts.Zones;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules and error paths the window and spell jobs rest on, in the example's scene.</summary>
    public class MenuJobsTests : SceneTests
    {
        private static TowerZoneModel zone(EZoneType type)
        {
            // Single throws if the player has no zone of that type or more than one.
            return player.TowerZones.Single(z => z.ZoneType == type);
        }

        /// <summary>A backend that answers the calls it is given replies for, by name, and leaves the others unanswered.</summary>
        public class Answers : DispatchProxy
        {
            public readonly Dictionary<string, object[]> Replies = new Dictionary<string, object[]>();

            /// <summary>
            /// Replies are matched by method name alone, so overloads share a reply. An unmatched
            /// call never calls back, and the caller keeps waiting.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                object[] reply;
                if (Replies.TryGetValue(method.Name, out reply))
                    ((Delegate)args.Last()).DynamicInvoke(reply);
                return null;
            }
        }

        /// <summary>Puts the backend in the manager's place of the game's one.</summary>
        private static void use(IBackendClient backend, object manager)
        {
            // SetValue throws if the manager's type has no such field visible to GetField.
            manager.GetType().GetField("_backendClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, backend);
        }

        private static Answers answering(object manager)
        {
            // The created object both implements IBackendClient and derives from Answers, hence
            // the cast through object below.
            var backend = DispatchProxy.Create<IBackendClient, Answers>();
            use(backend, manager);
            return (Answers)(object)backend;
        }

        private static bool enabled<T>(string path) where T : Behaviour
        {
            // Find needs the object active at that path. A missing object or component throws.
            return GameObject.Find(path).GetComponent<T>().enabled;
        }

        [Fact]
        public void CardsDroppedOnCellsMoveOrSwapAndCardsDroppedOnTheBinLeaveTheirSlots()
        {
            click("Canvas/MainUi/TowerMenuButton");
            _host.Run("frames 2");
            var menu = GameObject.Find("Canvas/Menu(Clone)").transform;
            // card finds the menu child that holds the named child. drag fails the test if the
            // host could not complete the drag.
            Transform card(string child) => menu.Cast<Transform>().Single(t => t.Find(child) != null);
            void drag(Transform from, Transform to) => Assert.True(_host.Drag(from.gameObject, to.gameObject));
            var cells = menu.Find("DefendersGrid");
            // Guid.Empty's string marks a free defender slot.
            string hunter = zone(EZoneType.Bow).AssignedDefenders[0], gunner = zone(EZoneType.Mortar).AssignedDefenders[0], empty = Guid.Empty.ToString();

            // the grid's rows are the floors (Mortar first); the hunter moves to a free mortar cell, then onto the gunner's
            drag(card("hunter(Clone)"), cells.GetChild(2));
            // The hunter fills Mortar slot 2 and leaves its Bow slot free.
            Assert.Equal(new[] { gunner, empty, hunter, empty }, zone(EZoneType.Mortar).AssignedDefenders);
            Assert.Equal(empty, zone(EZoneType.Bow).AssignedDefenders[0]);
            // Dropping on an occupied cell swaps the two. The gunner goes to the hunter's old slot
            // 2, and the ten frames let its card settle there within one unit.
            drag(card("hunter(Clone)"), cells.GetChild(0));
            _host.Run("frames 10");
            Assert.Equal(new[] { hunter, empty, gunner, empty }, zone(EZoneType.Mortar).AssignedDefenders);
            Assert.True(Vector3.Distance(cells.GetChild(2).position, card("gunner(Clone)").position) < 1);

            // on the bin a defender leaves the tower, a spell frees its slot; the roster then gives the spell back
            var bin = menu.Find("DeleteBin");
            // Binning a defender frees its slot and lowers the counter.
            drag(card("gunner(Clone)"), bin);
            Assert.Equal(new[] { hunter, empty, empty, empty }, zone(EZoneType.Mortar).AssignedDefenders);
            Assert.Equal("3 / 8", menu.Find("DefendersCounter").GetComponent<Text>().text);
            // Binning a spell card removes slot 0's key from AssignedSpells rather than storing an
            // empty value.
            drag(menu.Cast<Transform>().First(t => t.name == "SpellCard(Clone)"), bin);
            Assert.False(player.AssignedSpells.ContainsKey(0));
            Assert.Equal("2 / 3", menu.Find("SpellsCounter").GetComponent<Text>().text);
            // Tapping the now empty slot opens the magic roster. Picking a card there assigns it
            // to slot 0.
            click("Canvas/Menu(Clone)/MagicGrid/SpellSlot(Clone)");
            _host.Run("frames 2");
            click("Canvas/Roster(Clone)/TabControl/MagicRosterTab(Clone)/Content/SpellRosterCard(Clone)");
            Assert.Equal("heal-castle", player.AssignedSpells[0]);
        }

        [Fact]
        public void StunningBoughtAndAssignedStunsTheSectorsEnemiesAndTheRedMoonBurnsThem()
        {
            click("Canvas/MainUi/CampButton");
            click("Canvas/Shop(Clone)/Tabs/MagicFlag");
            var stunningCard = GameObject.Find("Canvas/Shop(Clone)/Scroll/MagicCatalog").transform.GetChild(1).gameObject;
            // The card is clicked twice, then 70 frames run before the shop is left.
            Assert.True(EventSystem.Click(stunningCard));
            Assert.True(EventSystem.Click(stunningCard));
            _host.Run("frames 70");
            click("Canvas/Shop(Clone)/BackButton");

            // the poisoned fog's card in the menu gives its slot to the stunning through the roster
            click("Canvas/MainUi/TowerMenuButton");
            var menu = GameObject.Find("Canvas/Menu(Clone)").transform;
            // Picks the spell card whose position matches the third magic grid cell, slot 2.
            Assert.True(EventSystem.Click(menu.Cast<Transform>().Single(t => t.name == "SpellCard(Clone)" && t.position == menu.Find("MagicGrid").GetChild(2).position).gameObject));
            _host.Run("frames 2");
            // Content child 3 is taken as the stunning card. The next assert checks it landed in
            // slot 2.
            Assert.True(EventSystem.Click(GameObject.Find("Canvas/Roster(Clone)/TabControl/MagicRosterTab(Clone)/Content").transform.GetChild(3).gameObject));
            Assert.Equal("stunning", player.AssignedSpells[2]);
            click("Canvas/Menu(Clone)/BackButton");

            click("Canvas/MainUi/MapButton");
            click("Canvas/MissionsMap/Map/Objects/MissionTemplate(Clone)");
            click("Canvas/MissionsMap/Map/Info/StartButton");
            // 180 frames pass before sector 6's enemies are read. NotEmpty makes sure the spell
            // has targets.
            _host.Run("frames 180");
            var sector = GameObject.Find("BattleZone/Sector6");
            var enemies = sector.GetComponent<BattleZoneSectorBehaviour>().GetEnemies().Select(e => e.GetComponent<CharacterBehaviour>()).ToList();
            Assert.NotEmpty(enemies);
            // a floor is no target for a sector spell: the tap ends the search and the charge stays
            var panel = GameObject.Find("Canvas/SpellsPanel").GetComponent<SpellsPanelBehaviour>();
            click("Canvas/SpellsPanel/Spell2");
            // The press starts casting, and Casting stays true until a tap ends it.
            Assert.True(panel.Casting);
            Assert.True(_host.Run("tap Tower/BowFloor_1(Clone)/BowFloorSelector"));
            Assert.False(panel.Casting);
            // The charge count is still 2 after the tap on the floor.
            Assert.Equal(2, player.Spells.Single(s => s.Kind == "stunning").Count);
            click("Canvas/SpellsPanel/Spell2");
            Assert.True(_host.Run("tap BattleZone/Sector6"));
            // One tap on the sector stuns every enemy it held and uses one charge, 2 to 1.
            Assert.All(enemies, e => Assert.True(e.HasStunned()));
            Assert.Equal(1, player.Spells.Single(s => s.Kind == "stunning").Count);

            // the red moon (a level 2 spell) cast by the spell manager on the same sector
            var spells = read<SpellManager>(panel, "_spellManager");
            // Health is snapshotted so each enemy can be shown to lose some.
            var health = enemies.Select(e => e.Model.Health.Value).ToList();
            spells.CastSpell(read<BalanceService>(spells, "_balanceService").GetSpellModel("red-moon-light", 1), sector);
            Assert.All(enemies.Zip(health), p => Assert.True(p.First.Model.Health.Value < p.Second));
            Assert.NotNull(GameObject.Find("redmoonlight(Clone)"));
        }

        [Fact]
        public void ASlotAssignedASpellThePlayerOwnsNoneOfStaysEmptyAndIgnoresPressesAndTheBattleStartsWhole()
        {
            // The player keeps slot 2's assignment but owns no poisoned fog.
            player.Spells.RemoveAll(s => s.Kind == "poisoned-fog");
            click("Canvas/MainUi/MapButton");
            click("Canvas/MissionsMap/Map/Objects/MissionTemplate(Clone)");
            click("Canvas/MissionsMap/Map/Info/StartButton");
            _host.Run("frames 60");
            // The timer has counted down, so the battle started despite the unowned spell.
            Assert.Equal("09:58", GameObject.Find("Canvas/BattlePanel/CountdownTimer").GetComponentInChildren<Text>().text);
            var panel = GameObject.Find("Canvas/SpellsPanel").GetComponent<SpellsPanelBehaviour>();
            // The unowned spell leaves slot 2 without a model, so its press starts no cast while
            // Spell1 still does.
            Assert.Null(panel.Spells[2].Model);
            click("Canvas/SpellsPanel/Spell2");
            Assert.False(panel.Casting);
            click("Canvas/SpellsPanel/Spell1");
            Assert.True(panel.Casting);
        }

        [Fact]
        public void TheServersErrorChangesNothingAndTheHealAndChargeTheBackendGrantsReachTheInfoWindows()
        {
            var errors = new List<string>();
            // Only error-level messages are collected. The handler is removed in finally so it
            // does not outlive the test.
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
            Application.logMessageReceived += log;
            try
            {
                click("Canvas/MainUi/RosterButton");
                click("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content/DefenderRosterCardDamaged");
                // the real client reaches the server stand-in, which answers with its error: nothing changes
                var defenders = read<DefendersManager>(GameObject.Find("Canvas/DefenderInfo(Clone)").GetComponent<DefenderInfoBehaviour>(), "_defendersManager");
                // A real client made with null arguments. Its heal call fails with the error
                // asserted below as the only one logged.
                use(new PlayfabClient(null, null, null), defenders);
                click("Canvas/DefenderInfo(Clone)/HealButton");
                Assert.Equal(new[] { "Error during buying defender heal: ExecuteCloudScript BuyDefenderHeal: the game server is not available here (its cloud scripts are not rebuilt)" }, errors);
                // The failed call leaves the health text at 60 / 150 and the scrolls at 12.
                Assert.Equal("60 / 150", GameObject.Find("Canvas/DefenderInfo(Clone)/Health/Hp").GetComponent<Text>().text);
                Assert.Equal(12, player.Properties.Scrolls);

                // an answer the backend grants: the defender healed, the scrolls paid
                var backend = answering(defenders);
                // The reply lists every defender as before except the veteran, whose health is
                // raised to 150.
                var healed = player.Defenders.Select(d => new DefenderPersistentModel { Kind = d.Kind, Id = d.Id, Health = d.Kind == "veteran" ? 150 : d.Health, UpgradeLevel = d.UpgradeLevel, Statistics = d.Statistics }).ToList();
                // Keyed by backend method name: a null error, then the result.
                backend.Replies["BuyDefenderHeal"] = new object[] { null, new BuyDefenderHealResult { DefendersPersistents = healed, NewPlayerScrolls = 8 } };
                click("Canvas/DefenderInfo(Clone)/HealButton");
                Assert.Equal("150 / 150", GameObject.Find("Canvas/DefenderInfo(Clone)/Health/Hp").GetComponent<Text>().text);
                // The bar shows the result's NewPlayerScrolls.
                Assert.Equal("8", GameObject.Find("Canvas/MainUi/ResourcesBar/Scrolls").GetComponent<Text>().text);
                click("Canvas/DefenderInfo(Clone)/BackButton");

                click("Canvas/Roster(Clone)/MagicFlag");
                click("Canvas/Roster(Clone)/TabControl/MagicRosterTab(Clone)/Content/SpellRosterCardLowAmount");
                backend = answering(read<SpellManager>(GameObject.Find("Canvas/SpellInfo(Clone)").GetComponent<SpellInfoBehaviour>(), "_spellManager"));
                // Poisoned fog's count becomes 2, which the info window shows as 2/3. The scrolls
                // become 5.
                var charged = player.Spells.Select(p => new SpellPersistentModel { Kind = p.Kind, Count = p.Kind == "poisoned-fog" ? 2 : p.Count, UpgradeLevel = p.UpgradeLevel }).ToList();
                backend.Replies["BuySpellCharge"] = new object[] { null, new BuySpellChargeResult { SpellsPersistents = charged, NewPlayerScrolls = 5 } };
                click("Canvas/SpellInfo(Clone)/RechargeButton");
                Assert.Contains("2/3", string.Join("; ", GameObject.Find("Canvas/SpellInfo(Clone)").GetComponentsInChildren<Text>().Select(t => t.text)));
                Assert.Equal(5, player.Properties.Scrolls);
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }

        [Fact]
        public void PersistentsTheBackendSendsWithAHealedDefenderWoundedReachItsCardAndWithoutTheShownOneLeaveItsInfoAsItWas()
        {
            var errors = new List<string>();
            // Here exceptions are collected. The final Empty shows that neither answer threw
            // inside a callback.
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
            Application.logMessageReceived += log;
            try
            {
                click("Canvas/MainUi/RosterButton");
                // ?. skips roster cards that hold no model.
                var hunter = GameObject.Find("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content").GetComponentsInChildren<DefenderRosterCardBehaviour>().Single(c => read<DefenderModel>(c, "_model")?.Kind == "hunter");
                Assert.True(hunter.AssignedBg.enabled);
                click("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content/DefenderRosterCardDamaged");
                var backend = answering(read<DefendersManager>(GameObject.Find("Canvas/DefenderInfo(Clone)").GetComponent<DefenderInfoBehaviour>(), "_defendersManager"));

                // the heal's answer has the hunter, at full health till now, wounded: its card shows the healing
                var wounded = player.Defenders.Select(d => new DefenderPersistentModel { Kind = d.Kind, Id = d.Id, Health = d.Kind == "hunter" ? 50 : d.Health, UpgradeLevel = d.UpgradeLevel, Statistics = d.Statistics }).ToList();
                backend.Replies["BuyDefenderHeal"] = new object[] { null, new BuyDefenderHealResult { DefendersPersistents = wounded, NewPlayerScrolls = 8 } };
                click("Canvas/DefenderInfo(Clone)/HealButton");
                click("Canvas/DefenderInfo(Clone)/BackButton");
                _host.Run("frames 1");
                // After a frame the card shows 50, shows its heal time and hides its assigned
                // background.
                Assert.Equal(50, hunter.HealthBar.value);
                Assert.True(hunter.HealTime.enabled);
                Assert.False(hunter.AssignedBg.enabled);

                // an answer without the veteran whose info is open: the info stays as it was
                click("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content/DefenderRosterCardDamaged");
                // The answer leaves out the veteran whose info is open, and the info keeps showing
                // its old 60 / 150.
                backend.Replies["BuyDefenderHeal"] = new object[] { null, new BuyDefenderHealResult { DefendersPersistents = player.Defenders.Where(d => d.Kind != "veteran").ToList(), NewPlayerScrolls = 4 } };
                click("Canvas/DefenderInfo(Clone)/HealButton");
                _host.Run("frames 2");
                Assert.Equal("60 / 150", GameObject.Find("Canvas/DefenderInfo(Clone)/Health/Hp").GetComponent<Text>().text);
                Assert.Empty(errors);
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }

        [Fact]
        public void ASaveTheServerFailsIsRetriedBehindTheSplashAndOnceItSucceedsTheBackKeyClosesWindowsAgain()
        {
            // the real client's retrying proxy, in front of a server that loses the first save
            var splash = GameObject.Find("MainInstaller").GetComponent<Assets.Scripts.MainInstaller>().LoadingSplash;
            // Only the splash is given. The inner client is replaced by an Answers proxy through
            // the private _playfabClient field.
            var retrying = new PlayfabClientRetryingProxy(null, splash, null, null, null);
            var server = DispatchProxy.Create<IBackendClient, Answers>();
            typeof(PlayfabClientRetryingProxy).GetField("_playfabClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(retrying, server);
            var replies = ((Answers)(object)server).Replies;
            click("Canvas/MainUi/TowerMenuButton");
            use(retrying, GameObject.Find("Canvas/Menu(Clone)").GetComponent<MenuBehaviour>());
            // A single-argument reply: the callback gets the error text and the save fails.
            replies["SaveAssignments"] = new object[] { "connection lost" };
            click("Canvas/Menu(Clone)/BackButton");
            // Leaving the menu saves the assignments, and the failure keeps the splash up.
            Assert.True(splash.gameObject.activeSelf);

            // A null error lets the next try succeed. 510 frames give the retry time to run and
            // the splash to close.
            replies["SaveAssignments"] = new object[] { null };
            _host.Run("frames 510");
            Assert.False(splash.gameObject.activeSelf);
            click("Canvas/MainUi/SettingsButton");
            // The back key closes the settings window again once the save has gone through.
            Assert.True(_host.Run("key escape"));
            Assert.Null(GameObject.Find("Canvas/Settings(Clone)"));
        }

        [Fact]
        public void UpgradeWindowsRefuseBelowTheTowerLevelAtTheMaximumAndWithoutTheGoldAndShowWhatTheBackendGrants()
        {
            // the rifle at level 2: level 3 needs tower level 2
            click("Canvas/MainUi/RosterButton");
            click("Canvas/Roster(Clone)/WeaponsFlag");
            // read on _model picks the rifle-1 card. ?. skips cards without a model.
            var rifle = GameObject.Find("Canvas/Roster(Clone)/TabControl/WeaponsRosterTab(Clone)/Content").GetComponentsInChildren<WeaponCardBehaviour>().Single(c => read<WeaponModel>(c, "_model")?.Kind == "rifle-1");
            Assert.True(EventSystem.Click(rifle.gameObject));
            _host.Run("frames 1");
            click("Canvas/WeaponInfo(Clone)/UpgradeButton");
            // At tower level 1 the tower-level check stays off and the upgrade button disabled.
            Assert.False(enabled<Image>("Canvas/UpgradeWeapon(Clone)/TowerLevel/Check"));
            Assert.False(enabled<Button>("Canvas/UpgradeWeapon(Clone)/UpgradeButton"));
            click("Canvas/UpgradeWeapon(Clone)/BackButton");
            click("Canvas/WeaponInfo(Clone)/BackButton");
            click("Canvas/Roster(Clone)/BackButton");

            // Upgrades the tower through the Building window, which opens the engineer's level 3.
            click("Canvas/MainUi/TowerMenuButton");
            click("Canvas/Menu(Clone)/UpgradeButton");
            click("Canvas/Building(Clone)/UpgradeButton");
            click("Canvas/Building(Clone)/BackButton");
            click("Canvas/Menu(Clone)/BackButton");

            // now the engineer's last level is open; the backend grants it and takes the gold
            click("Canvas/MainUi/RosterButton");
            // Content child 2 is taken as the engineer. The upgrade window's title confirms it.
            Assert.True(EventSystem.Click(GameObject.Find("Canvas/Roster(Clone)/TabControl/DefendersRosterTab(Clone)/Content").transform.GetChild(2).gameObject));
            _host.Run("frames 1");
            click("Canvas/DefenderInfo(Clone)/UpgradeButton");
            Assert.Contains("Инженер: улучшение до уровня 3", string.Join("; ", GameObject.Find("Canvas/UpgradeDefender(Clone)").GetComponentsInChildren<Text>().Select(t => t.text)));
            Assert.True(enabled<Button>("Canvas/UpgradeDefender(Clone)/UpgradeButton"));
            answering(read<DefendersManager>(GameObject.Find("Canvas/UpgradeDefender(Clone)").GetComponent<DefenderUpgradeBehaviour>(), "_defendersManager"))
                .Replies["Upgrade"] = new object[] { null, new UpgradeResult { AU = 16, FD = 30, SC = 10 } };
            click("Canvas/UpgradeDefender(Clone)/UpgradeButton");
            Assert.Equal(3, player.Defenders.Single(d => d.Kind == "engineer").UpgradeLevel);
            Assert.Equal("16", GameObject.Find("Canvas/MainUi/ResourcesBar/Gold").GetComponent<Text>().text);
            // Level 3 is the engineer's last, so the window now shows the maximum and disables
            // upgrading.
            Assert.Equal("Наибольший уровень", GameObject.Find("Canvas/UpgradeDefender(Clone)/Title").GetComponent<Text>().text);
            Assert.False(enabled<Button>("Canvas/UpgradeDefender(Clone)/UpgradeButton"));
            click("Canvas/UpgradeDefender(Clone)/BackButton");
            click("Canvas/DefenderInfo(Clone)/BackButton");

            // the castle's heal asks 40 gold for level 2: 16 is not enough
            click("Canvas/Roster(Clone)/MagicFlag");
            click("Canvas/Roster(Clone)/TabControl/MagicRosterTab(Clone)/Content/SpellRosterCard(Clone)");
            click("Canvas/SpellInfo(Clone)/UpgradeButton");
            Assert.True(enabled<Image>("Canvas/UpgradeSpell(Clone)/TowerLevel/Check"));
            // The tower level suffices, but 16 gold is below the 40 asked. The price turns
            // NotEnoughColor and the button stays disabled.
            Assert.Equal("40", GameObject.Find("Canvas/UpgradeSpell(Clone)/Price/Gold").GetComponent<Text>().text);
            Assert.Equal(GameObject.Find("Canvas/UpgradeSpell(Clone)").GetComponent<SpellUpgradeBehaviour>().NotEnoughColor, GameObject.Find("Canvas/UpgradeSpell(Clone)/Price/Gold").GetComponent<Text>().color);
            Assert.False(enabled<Button>("Canvas/UpgradeSpell(Clone)/UpgradeButton"));
        }

        [Fact]
        public void ATowerUpgradeThatOpensAFloorThePlayerHasNoWeaponForAddsItEmptyAndFinishesTheUpgrade()
        {
            // a tower of three floors, with no ballista owned: level 2 has four
            player.TowerZones.RemoveAll(z => z.ZoneType == EZoneType.Ballista);
            player.Weapons.RemoveAll(w => w.Kind == "ballista-1");
            click("Canvas/MainUi/TowerMenuButton");
            click("Canvas/Menu(Clone)/UpgradeButton");
            click("Canvas/Building(Clone)/UpgradeButton");
            Assert.Equal(2, player.Properties.Level);
            // The upgrade adds the Ballista zone with no weapon and still reaches level 2. The
            // window moves on to level 3 and the gold shown becomes 116.
            Assert.Null(zone(EZoneType.Ballista).AssignedWeapon);
            Assert.Equal("116", GameObject.Find("Canvas/MainUi/ResourcesBar/Gold").GetComponent<Text>().text);
            Assert.Equal("Улучшение башни до уровня 3", GameObject.Find("Canvas/Building(Clone)/TopText").GetComponent<Text>().text);
        }

        [Fact]
        public void TheMarketShowsWhatTheBackendGivesForABundleAndOnTheRealClientTheStoreDeclinesARealMoneyOne()
        {
            var log = new List<string>();
            // Every log type and text is recorded, so the store's failures can be matched by
            // prefix.
            Application.LogCallback record = (text, stack, type) => log.Add(type + " " + text);
            Application.logMessageReceived += record;
            try
            {
                click("Canvas/MainUi/ShopButton");
                var shop = read<ShopManager>(GameObject.Find("Canvas/ResourcesShop(Clone)").GetComponent<ResourcesShopBehaviour>(), "_shopManager");
                // The reply is a dictionary of resource codes. Gold and scrolls take their values,
                // 250 and 10.
                answering(shop).Replies["ResourcesPurchase"] = new object[] { null, new Dictionary<string, int> { { "AU", 250 }, { "FD", 30 }, { "SC", 10 } } };
                click("Canvas/ResourcesShop(Clone)/Scroll/ResourcesCatalog/ResourcesShopCard(Clone)");
                Assert.Equal(new[] { 250, 10 }, new[] { player.Properties.Gold, player.Properties.Scrolls });
                Assert.Equal("250", GameObject.Find("Canvas/ResourcesShop(Clone)/Resources/Gold").GetComponent<Text>().text);

                click("Canvas/ResourcesShop(Clone)/Tabs/ScrollsFlag");
                var store = new PurchaseManager();
                // The store is set up with the real-money bundles. The price callback is ignored.
                store.InitializePurchasing(game.ResourcesShopContent.RealBundles, prices => { });
                // The real client uses this store, so the scrolls bundle goes through a real-money
                // purchase.
                use(new PlayfabClient(null, null, store), shop);
                click("Canvas/ResourcesShop(Clone)/Scroll/ScrollsCatalog/ResourcesShopCard(Clone)");
                _host.Run("frames 5");
                // The store declines with PaymentDeclined and the shop logs its own error. The
                // scrolls stay at 10 in the model and the window.
                Assert.Contains(log, l => l.StartsWith("Error OnPurchaseFailed: FAIL. Product: 'scrolls_small', PurchaseFailureReason: PaymentDeclined"));
                Assert.Contains(log, l => l.StartsWith("Error Resources shop purchase error: Error during purchasing:"));
                Assert.Equal(10, player.Properties.Scrolls);
                Assert.Equal("10", GameObject.Find("Canvas/ResourcesShop(Clone)/Resources/Scrolls").GetComponent<Text>().text);
            }
            finally
            {
                Application.logMessageReceived -= record;
            }
        }

        [Fact]
        public void TheCampShowsACardThePlayerCannotAffordAsNotEnoughAndItsSecondTapBuysNothing()
        {
            click("Canvas/MainUi/CampButton");
            var monk = GameObject.Find("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            // Gold is set after the camp opens, so the card's first tap shows the shortfall.
            player.Properties.Gold = 30;
            click("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            // The first tap shows NotEnough instead of Proof.
            Assert.True(monk.transform.Find("Purchase/NotEnough").gameObject.activeInHierarchy);
            Assert.False(monk.transform.Find("Purchase/Proof").gameObject.activeInHierarchy);
            click("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            // The second tap plus 70 frames buys nothing: no monk, the gold still 30 and the slot
            // still shown.
            _host.Run("frames 70");
            Assert.DoesNotContain(player.Defenders, d => d.Kind == "monk");
            Assert.Equal(30, player.Properties.Gold);
            Assert.True(monk.activeSelf);
        }

        [Fact]
        public void TheServersErrorOnACampPurchaseEndsTheWaitSoTheTabsAndBackWorkAgain()
        {
            click("Canvas/MainUi/CampButton");
            // The real client made with nulls answers the camp purchase with an error.
            use(new PlayfabClient(null, null, null), read<ShopManager>(GameObject.Find("Canvas/Shop(Clone)").GetComponent<ShopBehaviour>(), "_shopManager"));
            var monk = GameObject.Find("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            click("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            click("Canvas/Shop(Clone)/Scroll/DefendersCatalog/CampDefenderSlot");
            // The second tap starts the purchase and shows the Loading mark.
            Assert.True(monk.transform.Find("Loading").gameObject.activeSelf);
            _host.Run("frames 70");
            Assert.DoesNotContain(player.Defenders, d => d.Kind == "monk");
            // The error clears the Loading mark. The weapons tab and the back button then respond
            // again.
            Assert.False(monk.transform.Find("Loading").gameObject.activeSelf);
            click("Canvas/Shop(Clone)/Tabs/WeaponsFlag");
            Assert.True(GameObject.Find("Canvas/Shop(Clone)/Scroll/WeaponsCatalog").activeSelf);
            click("Canvas/Shop(Clone)/BackButton");
            Assert.Null(GameObject.Find("Canvas/Shop(Clone)"));
        }
    }
}
