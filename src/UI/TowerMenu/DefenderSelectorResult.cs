/*
 * Result popped from the backstack that carries the chosen defender.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DefenderSelectorResult
    {
        public readonly DefenderModel Defender;

        public DefenderSelectorResult(DefenderModel defender)
        {
            Defender = defender;
        }
    }
}
