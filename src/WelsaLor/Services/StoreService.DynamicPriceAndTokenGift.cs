/*
 * Two store operations live here. The first totals purchase counts per shop item, outside the PACK
 * and ABILITIES categories, from purchase rows filtered in the database. The second gifts reward
 * items that match known game items as tokens, passes the token list to
 * ProcessBlockchainTokenGifts, and returns DTOs for the daily and energy boosters.
 */
using Common;
using Common.Dto;
using Common.Dto.Store;
using Microsoft.EntityFrameworkCore;
using VerkoSdk.ApiModels;

namespace WelsaLor.Services;

public partial class StoreService
{
    public async Task<List<ShopTotalSupplyCloudData>> GetDynamicPriceCurveSupplys()
    {
        var dateTimeFrom = DateTime.UtcNow;
        var shopDatas = await gameDataService.GetShopDatas();
        // PACK is matched case-insensitively by upper-casing, but ABILITIES only in exact case.
        var filteredShopDatas = shopDatas.Where(x => x.ShopCategoryID.ToUpper() != "PACK" && x.ShopCategoryID != "ABILITIES");
        var storeItemIds = filteredShopDatas.Select(x => x.StoreItemID);
        // The item-id list is applied inside the query, so only shop-type purchases of the
        // remaining items are loaded.
        var dataInDb = await dbContext.PlayerPurchases.Where(x => x.OperationType == EnumOperationType.Purchase && EconomyConstants.SHOP_TRANSACTION_TYPES.Contains(x.TransactionType) && storeItemIds.Contains(x.Item))
            .Select(x => new { x.AccountId, x.Item, x.Date, x.LastPurchaseDate, x.PurchasesCount}).ToListAsync();

        var sups = new List<ShopTotalSupplyCloudData>();
        foreach (var shopData in filteredShopDatas)
        {
            // Sums PurchasesCount over all accounts' rows for this item, e.g. rows of 2 and 3 give
            // 5.
            var pushases = dataInDb.Where(x => x.Item == shopData.StoreItemID);
            // Items with no purchase rows are left out of the result rather than reported as zero.
            if (pushases.Any())
                sups.Add(new ShopTotalSupplyCloudData()
                {
                    StoreItemId = shopData.StoreItemID,
                    TotalPurchaseCount = pushases.Sum(x => x.PurchasesCount)
                });
        }

        return sups;
    }

    public async Task<BaseResponse<List<GameItemsDto>>> BlockchainTokenGift(string accountId, string description, IEnumerable<GameItemNameAmountDto> rewardItems)
    {
        var uniqueItems = await gameDataService.GetGameItems();
        // Rewards whose name matches no game item are dropped. The query is deferred and
        // enumerated by both loops below, and duplicate names are kept each time.
        var blockchainItems = rewardItems.Where(i => uniqueItems.Exists(u => u.ItemName == i.Name));

        var accountEntity = await dbContext.Accounts.AsNoTracking().FirstOrDefaultAsync(x => x.Id == accountId);
        accountEntity.EnsureNotNull(nameof(accountEntity));

        var tokens = new List<(string, EnumBlockchainTokenType?, string, decimal)>();
        foreach (var reward in blockchainItems)
        {
            var item = uniqueItems.Find(x => x.ItemName == reward.Name);
            var blockchainTokenAddress = item.UniqueParameters?. GetV(EnumGameItemParameter.mintAddress).ToStr();
            // Scales the reward into the token's smallest unit, e.g. amount 1.5 with decimals 6
            // gives 1,500,000. Items without UniqueParameters are treated as having 0 decimals.
            var amount = (decimal)reward.Amount * (decimal)Math.Pow(10, item.UniqueParameters?.GetV(EnumGameItemParameter.decimals).ToFloat() ?? 0);
            // With no mint address, the account's token with the same symbol supplies the address,
            // which is null when none matches.
            if (string.IsNullOrEmpty(blockchainTokenAddress))
            {
                var token = accountEntity.PlayerBase.Tokens.FirstOrDefault(x => x.Symbol == reward.Name);
                tokens.Add((token?.Address, null, reward.Name, amount));
            }
            else
            {
                tokens.Add((blockchainTokenAddress, null, reward.Name, amount));
            }
        }

        await ProcessBlockchainTokenGifts(accountEntity, tokens, description);

        var rewardedItems = new List<GameItemsDto>();
        foreach (var item in blockchainItems)
        {
            // Only the daily and energy items yield a DTO, read from the account entity loaded
            // before the gift was processed. Other gifted tokens are not returned.
            switch (item.Name)
            {
                case EconomyConstants.DAILY_ITEM_NAME:
                    {
                        var dailyItem = accountEntity.PlayerBase.XpBooster.ConvertToDailyItem();
                        rewardedItems.Add(dailyItem);
                    }
                    break;
                case EconomyConstants.ENERGY_ITEM_NAME:
                    {
                        var energyItem = accountEntity.PlayerBase.EnergyBooster.ConvertToEnergyDto();
                        rewardedItems.Add(energyItem);
                    }
                    break;
                default:
                    break;
            }
        }

        return new BaseResponse<List<GameItemsDto>>()
        {
            IsSuccess = true,
            Result = rewardedItems
        };
    }
}
