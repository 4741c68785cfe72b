/*
 * Seven tutorial conditions on game state; None, as value zero, is the default.
 */
namespace Assets.Scripts.Models.Enums
{
    public enum ETutorialConditionType
    {
        None,
        DefenderLowHealth,
        BallistaAvailable,
        SpellLowAmount,
        RifleFloor,
        HaveLevel6,
        HaveGoldForTowerUpgrade
    }
}
