/*
 * Three cell states for pathfinding; Empty, as value zero, is the default.
 */
namespace Assets.Scripts.Framework.Pathfinding
{
    public enum ECellState
    {
        Empty,
        Ground,
        Lift
    }
}
