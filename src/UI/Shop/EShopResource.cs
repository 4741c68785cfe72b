/*
 * Three shop resources: Gold, Food and Scrolls; Gold is the default.
 */
namespace Assets.Scripts.UI.Shop
{
    public enum EShopResource
    {
        Gold,
        Food,
        Scrolls
    }
}
