/*
 * Shop data: bundles that trade one currency amount for another, sellable catalog items with costs
 * and an unlock level, and localized prices keyed by string.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Server;

namespace Assets.Scripts.Models {
    public class ShopItemValueModel {
        public EShopCurrencyType Type;
        /// <summary>
        /// Count is a float, so bundle amounts need not be whole numbers.
        /// </summary>
        public float Count;
    }

    public class ResourcesShopItemModel {
        public string Id;
        public ShopItemValueModel Value;
        public ShopItemValueModel Cost;
    }

    [Serializable]
    public class SellingItemModel {
        public string Catalog;
        public string Kind; // for init model use this
        public string Id; // for gain this
        /// <summary>
        /// Keyed by string, so one item can carry several cost entries at once.
        /// </summary>
        public Dictionary<string, int> Cost;
        public int UnlockLevel;
    }

    [Serializable]
    public class ShopContent {
        public List<SellingItemModel> Weapons;
        public List<SellingItemModel> Defenders;
        public List<SellingItemModel> Spells;
    }

    [Serializable]
    public class ResourcesShopContent {
        public List<ResourcesShopItemModel> VirtualBundles;
        public List<ResourcesShopItemModel> RealBundles;
        public Dictionary<string, LocalizedPrice> LocalizedPrices;
    }
}
