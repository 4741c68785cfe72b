/*
 * Checks that CloneUtil.DeepClone copies a SpellModel's values and its nested ImpactModel, so
 * changing the copy's impact leaves the source's at 3.
 */
using Assets.Scripts.Models;
using Assets.Scripts.Utility;
using Xunit;

namespace Game.Tests
{
    public class CloneUtilTests
    {
        [Fact]
        public void DeepCloneCopiesTheWholeGraph()
        {
            var spell = new SpellModel { Kind = "stunning", MaxCount = 2, Impact = new ImpactModel { Duration = 3 } };

            var copy = CloneUtil.DeepClone(spell);
            copy.Impact.Duration = 7;

            Assert.Equal("stunning", copy.Kind);
            Assert.Equal(2, copy.MaxCount);
            Assert.Equal(3, spell.Impact.Duration);
        }
    }
}
