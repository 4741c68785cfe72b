/*
 * Four shop currency codes; AU, as value zero, is the default.
 */
namespace Assets.Scripts.Models
{
    public enum EShopCurrencyType
    {
        AU,
        FD,
        SC,
        RM
    }
}
