/*
 * Twenty-three tutorial triggers naming points in battle, town, mission and menu flows; None, as
 * value zero, is the default.
 */
namespace Assets.Scripts.Models.Enums
{
    public enum ETutorialTrigger
    {
        None,
        BeforeBattle,
        StartWave,
        EnemiesCame,
        Town,
        BeforeMissionsMap,
        MissionsMap,
        MissionInfo,
        TowerMenu,
        /// <summary>
        /// Camp and roster menus each get separate defender, weapon and magic tab triggers.
        /// </summary>
        CampMenuDefenderTab,
        CampMenuWeaponTab,
        CampMenuMagicTab,
        RosterMenu,
        RosterMenuDefenderTab,
        RosterMenuWeaponTab,
        RosterMenuMagicTab,
        TowerUpgrade,
        WeaponUpgrade,
        WeaponInfo,
        SpellInfo,
        DefenderInfo,
        UpgratedTower,
        UpgratedWeapon
    }
}
