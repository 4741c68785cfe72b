/*
 * Carries a finished battle's outcome and counts to the UI; constructor arguments map in order to
 * Won, Id, Power, Wounded, Waves, Killed and Level, so call sites must keep that order.
 */
namespace Assets.Scripts.Services.Events.Ui
{
    public class UiEndBattleEvent
    {
        public UiEndBattleEvent(bool won, int id, int power, int wounded, int waves, int killed, int level)
        {
            Won = won;
            Id = id;
            Power = power;
            Wounded = wounded;
            Waves = waves;
            Killed = killed;
            Level = level;
        }

        public bool Won { get; }
        public int Id { get; }
        public int Power { get; }
        public int Wounded { get; }
        public int Waves { get; }
        public int Killed { get; }
        public int Level { get; }
    }
}
