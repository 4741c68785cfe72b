/*
 * Checks the path builders, the sector target searcher and the impact cast rules on game objects
 * and grids built in code, with no scene. The helpers prepare the inputs and read the results.
 * setField fills private fields. character makes a CharacterBehaviour with an EnemyModel and a box
 * collider. twoGroundRows opens two walkable rows. cells turns a path into "x,y" strings that
 * compare against an array. The two tests that make game objects call PlayerLoop.Reset and
 * BeginSceneLoad first and Reset again at the end, so objects from one test do not reach the next.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Models;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Pathfinding.SimplePath;
using Assets.Scripts.Services;
using Assets.Scripts.Zones;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BattleRulesTests
    {
        /// <summary>Sets a private field, where the game's own injection would (these tests build no scene).</summary>
        private static void setField(object target, string name, object value)
        {
            // GetField with NonPublic|Instance does not return private fields declared on a base
            // class, so the loop climbs BaseType until a type declares the field. If no type has
            // that name, type becomes null and the call throws.
            var type = target.GetType();
            while (type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
                type = type.BaseType;
            type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static GameObject character(string name, int health)
        {
            var go = new GameObject(name);
            // The first InteractiveProperty argument is the current health. The searcher test
            // passes 0 to make a character that must be skipped.
            setField(go.AddComponent<CharacterBehaviour>(), "_model", new EnemyModel { Health = new InteractiveProperty<int>(health, 100) });
            // The collider is what the sector's OnTriggerEnter2D is fed to register the character.
            go.AddComponent<BoxCollider2D>().size = new Vector2(20, 40);
            return go;
        }

        /// <summary>A grid whose rows 1 and 3 can be walked from x 0 to 9.</summary>
        private static GameGrid twoGroundRows()
        {
            // Only the cells set below are made walkable. Every other cell stays as GameGrid
            // creates it.
            var grid = new GameGrid();
            for (var x = 0; x < 10; x++)
            {
                grid.GetCell(x, 1).CanWalk = true;
                grid.GetCell(x, 3).CanWalk = true;
            }
            return grid;
        }

        private static IEnumerable<string> cells(WalkingPath path)
        {
            // A portal point gets " portal" after its coordinates. It marks the cell the path
            // arrives at through a link, not the cell it leaves.
            return path.Points.Select(p => p.Coordinates.X + "," + p.Coordinates.Y + (p.PortalPoint ? " portal" : ""));
        }

        [Fact]
        public void APathCrossesThePortalBetweenTwoGroundRows()
        {
            var grid = twoGroundRows();
            // Links cell (8,1) to cell (2,3). In the expected path, 8,1 is followed directly by
            // 2,3 portal.
            grid.LinkCells(8, 1, 2, 3);

            // The offsets of 10 and 5 put each position inside a cell. The start lands in cell
            // (1,1) and the target in cell (5,3), which are the first and last points expected.
            var path = grid.BuildPath(new Vector3(GridDimensions.X_SIZE + 10, GridDimensions.Y_SIZE + 5), new Vector3(GridDimensions.X_SIZE * 5 + 10, GridDimensions.Y_SIZE * 3 + 5));

            // The path includes both the start's cell and the target's cell.
            Assert.Equal(new[] { "1,1", "2,1", "3,1", "4,1", "5,1", "6,1", "7,1", "8,1", "2,3 portal", "3,3", "4,3", "5,3" }, cells(path));
        }

        [Fact]
        public void APathTakesTheNearerOfTwoPortals()
        {
            var grid = twoGroundRows();
            // Two links between the rows, at x 0 and x 7.
            grid.LinkCells(0, 1, 0, 3);
            grid.LinkCells(7, 1, 7, 3);

            var path = grid.BuildPath(new Vector3(GridDimensions.X_SIZE * 3 + 10, GridDimensions.Y_SIZE + 5), new Vector3(GridDimensions.X_SIZE * 2 + 10, GridDimensions.Y_SIZE * 3 + 5));

            // From (3,1) to (2,3), the link at x 0 gives 4 + 3 = 7 points. The link at x 7 would
            // give 5 + 6 = 11 points, so the shorter route is chosen.
            Assert.Equal(new[] { "3,1", "2,1", "1,1", "0,1", "0,3 portal", "1,3", "2,3" }, cells(path));
        }

        [Fact]
        public void AFloorPathRunsCellByCellFromTheStartsCellToTheTargets()
        {
            // With cells X_SIZE wide, x 10 is in cell 0 and X_SIZE*2+10 is in cell 2. The floor
            // path lists every cell in between.
            var path = new SimplePathFinding().BuildPath(new Vector3(10, 0), new Vector3(GridDimensions.X_SIZE * 2 + 10, 0));

            Assert.Equal(new[] { 0, 1, 2 }, path.Points.Select(p => p.Coordinates.X));
        }

        [Fact]
        public void TheSearcherGoesRoundTheLivingTargetsAndGivesNullWhenTheSectorIsCleared()
        {
            PlayerLoop.Reset();
            PlayerLoop.BeginSceneLoad();
            var sectorObject = new GameObject("Sector");
            var sector = sectorObject.AddComponent<BattleZoneSectorBehaviour>();
            // b has 0 health, so it is the dead one the searcher must pass over.
            GameObject a = character("a", 10), dead = character("b", 0), c = character("c", 10);
            // Registers each character in the sector as if its collider had entered the trigger.
            foreach (var enemy in new[] { a, dead, c })
                sector.OnTriggerEnter2D(enemy.GetComponent<BoxCollider2D>());

            var searcher = new TargetSearcherFactory().Create(sectorObject);
            // The searcher skips the dead b and wraps round after c, giving a, c, a.
            Assert.Equal(new[] { a, c, a }, new[] { searcher.FindNextTarget(), searcher.FindNextTarget(), searcher.FindNextTarget() });

            // Health dropping to 0 after registration also takes a target out of the rotation.
            a.GetComponent<CharacterBehaviour>().Model.Health.Value = 0;
            Assert.Equal(c, searcher.FindNextTarget());
            c.GetComponent<CharacterBehaviour>().Model.Health.Value = 0;
            // With no living target left, FindNextTarget returns null.
            Assert.Null(searcher.FindNextTarget());
            PlayerLoop.Reset();
        }

        [Fact]
        public void AnImpactIsCastOnTheCasterAroundItOrOnRandomSquads()
        {
            PlayerLoop.Reset();
            PlayerLoop.BeginSceneLoad();
            var zone = new GameObject("BattleZone") { tag = "BattleZone" }.AddComponent<BattleZoneBehaviour>();
            zone.Sectors = new List<GameObject>();
            var squads = new List<SquadController>();
            // Six sectors with Index 0 to 5. Sector 3 gets no squad, so there are five squads.
            for (var i = 0; i < 6; i++)
            {
                var sectorObject = new GameObject("Sector" + (i + 1));
                sectorObject.AddComponent<BattleZoneSectorBehaviour>().Index = i;
                zone.Sectors.Add(sectorObject);
                if (i == 3)
                    continue;
                var squad = new SquadController(null, new EventService(), null, null, null);
                // The squad and its sector are linked both ways through private fields.
                setField(squad, "_sector", sectorObject.GetComponent<BattleZoneSectorBehaviour>());
                setField(sectorObject.GetComponent<BattleZoneSectorBehaviour>(), "_squad", squad);
                squads.Add(squad);
            }
            var factory = new TargetSearcherFactory();
            // The caster sits in the sector with Index 1.
            var caster = squads[1];

            // CastType None yields only the caster.
            Assert.Equal(new[] { caster }, factory.Create(caster, new ImpactModel { CastType = ECastType.None }));
            // Around with Radius 1 takes indices 1 ± 1, so 0, 1 and 2, the caster's own sector
            // included.
            Assert.Equal(new[] { 0, 1, 2 }, factory.Create(caster, new ImpactModel { CastType = ECastType.Around, Radius = 1 }).Select(s => s.GetSector().Index).OrderBy(i => i));
            var random = factory.Create(caster, new ImpactModel { CastType = ECastType.Random, CastCount = 3 });
            // Random picks CastCount squads with no repeats.
            Assert.Equal(3, random.Distinct().Count());
            // Asking for 10 when only five squads exist yields all five.
            Assert.Equal(5, factory.Create(caster, new ImpactModel { CastType = ECastType.Random, CastCount = 10 }).Count);
            PlayerLoop.Reset();
        }
    }
}
