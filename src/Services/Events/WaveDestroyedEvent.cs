/*
 * Reports a destroyed enemy wave, carrying the EnemyWave itself.
 */
using Assets.Scripts.AI;

namespace Assets.Scripts.Services.Events
{
    public class WaveDestroyedEvent
    {
        public WaveDestroyedEvent(EnemyWave wave)
        {
            Wave = wave;
        }

        public EnemyWave Wave { get; }
    }
}
