/*
 * Spell timing: right away, or after a floor has been chosen.
 */
namespace Assets.Scripts.Models
{
    public enum ESpellWhenToUse
    {
        RightNow,
        AfterChoosingFloor
    }
}
