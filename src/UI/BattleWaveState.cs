/*
 * Integer wave state constants rather than an enum: Idle 0, Active 1, Defeated 2.
 */
namespace Assets.Scripts.UI
{
    public static class BattleWaveState
    {
        public const int Idle = 0;
        public const int Active = 1;
        public const int Defeated = 2;
    }
}
