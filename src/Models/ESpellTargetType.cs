/*
 * Spell targets: tower rooms, battle sectors, or none; TowerRooms is the default.
 */
namespace Assets.Scripts.Models
{
    public enum ESpellTargetType
    {
        TowerRooms,
        BattleSectors,
        NoTarget
    }
}
