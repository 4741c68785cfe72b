/*
 * Pairs an integer animation state with a WithBox flag.
 */
namespace Assets.Scripts.Structs
{
    public struct TowerPatrolAnimation
    {
        public int AnimationState;
        public bool WithBox;
    }
}
