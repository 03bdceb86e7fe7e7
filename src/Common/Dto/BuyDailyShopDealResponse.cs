/*
 * Store payloads. Buying a daily shop deal returns the inventory delta, the updated purchase
 * record and a nullable first-in-app-purchase flag. The other responses list daily deals, shard
 * packs and special offers, or the player's past daily shop purchases.
 */
using Common.Dto.Store;

namespace Common.Dto;

public class BuyDailyShopDealResponse : BaseResponse
{
    public List<ItemAmount> InventoryDelta { get; set; }
    public DailyShopDealCloudData ShopDealData { get; set; }
    public bool? IsFirstIAPPurchase { get; set; }
}

/// <summary>
/// Unlike its neighbours, this type does not derive from BaseResponse.
/// </summary>
public class BurnOrRewardResponse
{
    public List<ItemAmount> InventoryDelta { get; set; }
}

public class GetDailyShopItemsResponse : BaseResponse
{
    public IEnumerable<Common.Dto.GameData.Store.DailyShopDeal> Data { get; set; }
}

public class GetShardsPacksResponse : BaseResponse
{
    public IEnumerable<Common.Dto.GameData.Store.ShardsPack> Data { get; set; }
}

public class GetAllBundleInfosResponse : BaseResponse
{
    public IEnumerable<Common.Dto.GameData.Store.SpecialOffer> Data { get; set; }
}

public class GetDailyShopPurchasesResponse : BaseResponse
{
    public List<DailyShopDealCloudData> ShopDealDatas { get; set; }
}
