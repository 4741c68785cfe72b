/*
 * Checks the game's balance and localization data. The constructor loads the balance through
 * TestPlayfabClient and feeds it to a BalanceService, and xUnit runs the constructor for each
 * test. The tests walk every defender, weapon and spell kind up to its maximum level. They trace
 * an enemy's stat scaling through edited coefficients. They also match the "ru" localization
 * against the keys the sources pass to Localize and the "-name" key of each kind.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Factories;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Server;
using Assets.Scripts.Services;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's data, loaded through the game's own test backend and parsers.</summary>
    public class DataTests
    {
        private readonly IBackendClient _backend = new TestPlayfabClient();
        private BalanceData _data;
        private readonly BalanceService _balance = new BalanceService();

        public DataTests()
        {
            // The next line uses _data, so this relies on the callback running before
            // LoadBalanceData returns. Otherwise Init would get null.
            _backend.LoadBalanceData((error, data) => _data = data);
            _balance.Init(_data);
        }

        private static IEnumerable<string> kinds(List<Dictionary<string, object>> rows)
        {
            // Each row's "Kind" must be a string for the cast. Kinds that repeat across levels are
            // listed once.
            return rows.Select(r => (string)r["Kind"]).Distinct();
        }

        [Fact]
        public void EveryKindResolvesAtEveryLevelWithAnUpgradePrice()
        {
            foreach (var kind in kinds(_data.DefenderModelCollection))
                for (var level = 1; level <= _balance.GetDefenderMaxUpgradeLevel(kind); level++)
                {
                    Assert.Equal(kind, _balance.GetDefenderModel(kind, level).Kind);
                    // Level 1 needs no upgrade price. Every higher level must have at least one
                    // price entry. The kind and level form the failure message.
                    Assert.True(level == 1 || _balance.GetDefenderUpgradePrice(kind, level).Any(), kind + " " + level);
                }
            foreach (var kind in kinds(_data.WeaponModelCollection))
                for (var level = 1; level <= _balance.GetWeaponMaxUpgradeLevel(kind); level++)
                {
                    Assert.Equal(kind, _balance.GetWeaponModel(kind, level).Kind);
                    Assert.True(level == 1 || _balance.GetWeaponUpgradePrice(kind, level).Any(), kind + " " + level);
                }
            foreach (var kind in kinds(_data.SpellModelCollection))
                for (var level = 1; level <= _balance.GetSpellMaxUpgradeLevel(kind); level++)
                {
                    Assert.Equal(kind, _balance.GetSpellModel(kind, level).Kind);
                    Assert.True(level == 1 || _balance.GetSpellUpgradePrice(kind, level).Any(), kind + " " + level);
                }
            Assert.True(_balance.CheckoutMaxTowerLevel() >= 3);
            Assert.All(_data.TowerLevelModel, t => Assert.True(t.Health > 0));
        }

        [Fact]
        public void AnEnemysHealthAndDamageScaleByItsLevelsCoefficientsEvenFractionalOnes()
        {
            // Index 1 of each coefficient list applies to a level 2 enemy. The test edits it to
            // fractional values.
            _data.BalanceCoefficients.Single(c => c.Type == "EnemyHealth").Value[1] = 1.2f;
            _data.BalanceCoefficients.Single(c => c.Type == "EnemyDamage").Value[1] = 0.6f;
            _data.BalanceCoefficients.Single(c => c.Type == "EnemyTowerDamage").Value[1] = 1.5f;

            // Traced from the level 1 values noted below: health 55 × 1.2 = 66 (max and current),
            // damage 5 × 0.6 = 3, tower damage 6 × 1.5 = 9.
            var spearman = _balance.GetEnemyModel(new EnemyDescriptor(EEnemyRace.Human, EEnemyType.Melee, "Spearman", 2));

            // 55 health, 5 damage and 6 tower damage at level 1
            Assert.Equal(new[] { 66, 66, 3, 9 }, new[] { spearman.Health.MaxValue, spearman.Health.Value, spearman.Weapon.Damage, spearman.Weapon.TowerDamage });
        }

        [Fact]
        public void TheLocalizationHoldsEveryKeyTheCodeAsksForAndEveryKindsName()
        {
            var localization = new LocalizationService();
            localization.LoadLocalization("ru");
            // Goes four folders up from the test assembly to reach the src folder.
            var src = Path.Combine(Directory.GetParent(typeof(DataTests).Assembly.Location).FullName, "..", "..", "..", "..", "src");
            // The pattern only catches a string literal passed as the first argument of Localize
            // and followed by a comma or parenthesis. Keys built at run time are not collected.
            var keys = Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "Localize\\(\"([^\"]+)\"[,)]").Select(m => m.Groups[1].Value))
                .Concat(kinds(_data.DefenderModelCollection).Concat(kinds(_data.WeaponModelCollection)).Concat(kinds(_data.SpellModelCollection)).Select(k => k + "-name"))
                .Distinct().ToList();

            // The lower bound fails the test if the path or pattern finds nearly nothing, which
            // would let the next assert pass vacuously.
            Assert.True(keys.Count > 40);
            // A missing key comes back as the key in square brackets.
            Assert.DoesNotContain(keys, k => localization.ActiveLocalization.GetString(k) == "[" + k + "]");
        }
    }
}
