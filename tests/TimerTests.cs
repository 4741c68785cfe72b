/*
 * Tests GameTimer and GameTimerAdvanced against TimeService, stepping frames by hand through
 * PlayerLoop. The assembly attribute makes tests run one at a time, since they share static state
 * such as PlayerLoop, Resources.Root and Application.persistentDataPath. Each test resets the
 * player loop before creating its timers.
 */
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class TimerTests
    {
        [Fact]
        public void ScaledTimerStopsWhileTimeIsInactiveAndDirectTimerGoesOn()
        {
            PlayerLoop.Reset();
            var timeService = new TimeService();
            var scaled = new GameTimer(timeService, 0.09f);
            // The third argument marks this timer as direct, so it keeps counting while time is
            // inactive.
            var direct = new GameTimer(timeService, 0.1f, true);

            timeService.Active = false;
            for (var i = 0; i < 6; i++)
            {
                PlayerLoop.RunFrame();
                scaled.Update();
                direct.Update();
            }

            // Six inactive frames leave the scaled timer at its full 0.09.
            Assert.Equal(0.09f, scaled.GetCurrentTime());
            Assert.True(direct.Update());

            timeService.Active = true;
            // Five active frames do not yet finish it; the following Update does.
            for (var i = 0; i < 5; i++)
            {
                PlayerLoop.RunFrame();
                Assert.False(scaled.Update());
            }
            Assert.True(scaled.Update());
        }

        [Fact]
        public void AdvancedTimerFinishesOnTheTickThatCrossesItsTime()
        {
            PlayerLoop.Reset();
            var timer = new GameTimerAdvanced(new TimeService(), 0.05f);

            PlayerLoop.RunFrame();
            Assert.False(timer.Update());
            PlayerLoop.RunFrame();
            Assert.False(timer.Update());
            PlayerLoop.RunFrame();
            Assert.True(timer.Update());

            // Reset clears the finished state.
            timer.Reset();
            Assert.False(timer.IsFinished());
        }
    }
}
