using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.UI.Battle;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules and error paths the window and spell jobs rest on, in the example's scene.</summary>
    public class MenuJobsTests : IDisposable
    {
        private readonly Host _host;

        public MenuJobsTests()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "menujobs-" + Guid.NewGuid());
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

        private static T read<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static PlayerModel player
        {
            get { return read<GameModelService>(GameObject.Find("Canvas/SpellsPanel").GetComponent<SpellsPanelBehaviour>(), "_gameModelService").PlayerModel; }
        }

        private static TowerZoneModel zone(EZoneType type)
        {
            return player.TowerZones.Single(z => z.ZoneType == type);
        }

        /// <summary>Presses the card, moves the pointer to the point over 20 frames and lets go.</summary>
        private void drag(Transform card, Vector3 to)
        {
            Input.mousePosition = card.position;
            Assert.True(EventTrigger.Raise(card.gameObject, EventTriggerType.PointerDown));
            _host.Run("frames 1");
            Input.mousePosition = to;
            _host.Run("frames 20");
            Assert.True(EventTrigger.Raise(card.gameObject, EventTriggerType.PointerUp));
            _host.Run("frames 1");
        }

        [Fact]
        public void DefenderCardsDroppedOnCellsMoveOrSwapAndASpellCardDroppedOnTheBinLeavesItsSlot()
        {
            click("Canvas/MainUi/TowerMenuButton");
            _host.Run("frames 2");
            var menu = GameObject.Find("Canvas/Menu(Clone)").transform;
            Transform card(string child) => menu.Cast<Transform>().Single(t => t.Find(child) != null);
            var cells = menu.Find("DefendersGrid");
            string hunter = zone(EZoneType.Bow).AssignedDefenders[0], gunner = zone(EZoneType.Mortar).AssignedDefenders[0], empty = Guid.Empty.ToString();

            // the grid's rows are the floors (Mortar first); the hunter moves to a free mortar cell, then onto the gunner's
            drag(card("hunter(Clone)"), cells.GetChild(2).position);
            Assert.Equal(new[] { gunner, empty, hunter, empty }, zone(EZoneType.Mortar).AssignedDefenders);
            Assert.Equal(empty, zone(EZoneType.Bow).AssignedDefenders[0]);
            drag(card("hunter(Clone)"), cells.GetChild(0).position);
            _host.Run("frames 10");
            Assert.Equal(new[] { hunter, empty, gunner, empty }, zone(EZoneType.Mortar).AssignedDefenders);
            Assert.True(Vector3.Distance(cells.GetChild(2).position, card("gunner(Clone)").position) < 1);

            // a spell on the bin frees its slot; the roster then gives it back to a free slot
            var bin = menu.Find("DeleteBin").position;
            drag(menu.Cast<Transform>().First(t => t.name == "SpellCard(Clone)"), bin);
            Assert.False(player.AssignedSpells.ContainsKey(0));
            Assert.Equal("2 / 3", menu.Find("SpellsCounter").GetComponent<Text>().text);
            click("Canvas/Menu(Clone)/MagicGrid/SpellSlot(Clone)");
            _host.Run("frames 2");
            click("Canvas/Roster(Clone)/TabControl/MagicRosterTab(Clone)/Content/SpellRosterCard(Clone)");
            Assert.Equal("heal-castle", player.AssignedSpells[0]);

        }
    }
}
