/*
 * Serializable bundle purchase result holding an error string and string-keyed resource counts.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Server
{
    [System.Serializable]
    internal class PurchaseResourceBundleResult
    {
        public string Error;
        public Dictionary<string, int> NewResources;
    }
}
