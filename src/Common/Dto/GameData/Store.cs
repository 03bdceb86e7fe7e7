/*
 * Row types for three store tables. Daily shop deals have a purchase cap and visible/enabled
 * flags. Shard packs have price and reward pool ids and a bonus percentage. Special offers have a
 * type, an optional start date, a duration, a purchase limit, a discount and a reward pool.
 */
using System;

namespace Common.Dto.GameData;

public class Store
{
    public class DailyShopDeal : IGameData
    {
        public const string TableName = "Store.DailyShopDeals";
        
        
        public string StoreItemID { get; set; }
        public string ItemID { get; set; }
        public string PricePoolID { get; set; }
        public int MaxPurchaseCount { get; set; }
        public bool IsVisible { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class ShardsPack : IGameData
    {
        public const string TableName = "Store.Shards";

        public string ID { get; set; }
        public string PricePoolID { get; set; }
        public string RewardPoolID { get; set; }
        public int BonusPercentage { get; set; }
    }

    public class SpecialOffer : IGameData
    {
        public const string TableName = "Store.SpecialOffers";

        public string ID { get; set; }
        public EnumSpecialOfferType Type { get; set; }
        public string Name { get; set; }
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// Unlike ShopData, Duration here is a plain int, and this class has no time-window
        /// helpers.
        /// </summary>
        public int Duration { get; set; }
        public int PurchaseLimit { get; set; }
        public string PricePoolID { get; set; }
        public int Discount { get; set; }
        public string RewardPoolID { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
    }
}
