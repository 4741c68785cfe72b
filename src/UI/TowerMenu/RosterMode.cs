/*
 * Two roster modes: PurpleRoster, the default, and BlueRoster.
 */
namespace Assets.Scripts.UI.TowerMenu
{
    public enum RosterMode
    {
        PurpleRoster,
        BlueRoster
    }
}
