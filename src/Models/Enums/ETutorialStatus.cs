/*
 * Eleven tutorial statuses from None to Finish; None is zero and therefore the default value.
 */
namespace Assets.Scripts.Models.Enums
{
    public enum ETutorialStatus
    {
        None,
        Start,
        NextStage,
        SpellsPanel,
        PauseButton,
        OpenWeaponTab,
        DamageOnDefenders,
        Break,
        ShowTownButton,
        HideTownButton,
        Finish
    }
}
