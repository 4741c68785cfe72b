/*
 * Serializable purchase result pairing an error string with an item ID.
 */
namespace Assets.Scripts.Server
{

    [System.Serializable]
    internal class PurchaseResult
    {
        public string Error;
        public string ItemId;
    }
}
