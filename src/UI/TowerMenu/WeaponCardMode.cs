/*
 * Weapon card modes: the tower menu or one of two rosters, matching RosterMode's names.
 */
namespace Assets.Scripts.UI.TowerMenu
{
    public enum WeaponCardMode
    {
        TowerMenu,
        PurpleRoster,
        BlueRoster
    }
}
