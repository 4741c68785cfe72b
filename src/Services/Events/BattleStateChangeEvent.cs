/*
 * Announces a new battle state with an optional wave list; CameraService switches to the battle
 * zone only on Started.
 */
using System.Collections.Generic;
using Assets.Scripts.AI;

namespace Assets.Scripts.Services.Events
{
    public class BattleStateChangeEvent
    {
        public BattleStateChangeEvent(EBattleState state, List<EnemyWave> waves = null)
        {
            State = state;
            Waves = waves;
        }

        public EBattleState State { get; }
        public List<EnemyWave> Waves { get; }
    }
}
