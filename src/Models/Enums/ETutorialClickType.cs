/*
 * Eight tutorial click targets, None first; some name one item, others all floors or sectors.
 */
namespace Assets.Scripts.Models.Enums
{
    public enum ETutorialClickType
    {
        None,
        Button,
        Background,
        Sprite,
        TowerFloor,
        AllTowerFloors,
        BattleSector,
        AllBattleSectors
    }
}
