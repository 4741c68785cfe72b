/*
 * Checks that SpriteCache hands back the same sprite for a repeated path and keeps fifty at most.
 */
using Assets.Scripts.Factories;
using Xunit;

namespace Game.Tests
{
    public class SpriteCacheTests
    {
        [Fact]
        public void KeepsFiftySpritesAndEvictsTheOldestLoad()
        {
            var cache = new SpriteCache();
            var first = cache.GetSprite("Icons/0");
            var second = cache.GetSprite("Icons/1");

            Assert.Same(first, cache.GetSprite("Icons/0"));
            // Loads Icons/2 to Icons/50, which makes 51 distinct paths. Icons/0 goes even though
            // it was asked for again, so eviction follows load order rather than last use.
            for (var i = 2; i <= 50; i++)
                cache.GetSprite("Icons/" + i);

            Assert.Same(second, cache.GetSprite("Icons/1"));
            Assert.NotSame(first, cache.GetSprite("Icons/0"));
        }
    }
}
