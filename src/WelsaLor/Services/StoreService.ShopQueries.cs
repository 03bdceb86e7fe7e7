/*
 * Picks up to three characters for the store and totals shop purchases, both across all players
 * and for one user. The two purchase queries share one pattern: load shop entries from
 * gameDataService, keep the enabled ones whose sale window is open now, fetch matching
 * PlayerPurchases rows of shop transaction types in one database query, then group and sum those
 * rows in memory per shop entry.
 */
using System.Numerics;
using Microsoft.EntityFrameworkCore;
using Common;
using Common.Data.Entities.GameContext;
using Common.Dto;
using Common.Dto.GameData;
using VerkoSdk.ApiModels.GameEconomy;
using VerkoSdk.ApiModels.GameEconomy.Responses;
using VerkoSdk.Enums;
using static VerkoSdk.VerkoClient;

namespace WelsaLor.Services;

public partial class StoreService
{
    public async Task<List<NFTCharacterData>> GetUserCharactersForStore(List<NFTCharacterData> characters)
    {
        var filteredCharacters = new List<NFTCharacterData>();
        // The seed is midnight UTC of the current day, so every call on the same day shuffles the
        // same way; the cast to int keeps only the low bits of the ticks.
        var currentDay = DateTime.UtcNow;
        var lastSubDate = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day);
        var seed = lastSubDate.Ticks;
        var rnd = new Random((int)seed);
        var shuffledCharacters = new List<NFTCharacterData>();
        foreach (var character in characters)
        {
            // Characters that are borrowed or lent out are skipped, and so are those already at
            // their max level.
            if (character.CurrentBorrowInfo != null || character.CurrentLendInfo != null)
                continue;
            if (character.Level < await gameDataService.GetCharacterMaxLevel(character))
                filteredCharacters.Add(character);
        }

        // Sorting by Id first makes the daily shuffle depend only on which characters qualify, not
        // on the order the caller passed them in.
        filteredCharacters.Sort((x, y) => x.Id.CompareTo(y.Id));
  
        while (filteredCharacters.Count > 0)
        {
            var rndId = rnd.Next(0, filteredCharacters.Count);
            shuffledCharacters.Add(filteredCharacters[rndId]);
            filteredCharacters.RemoveAt(rndId);
        }

        // Returns at most three characters, fewer if fewer qualify, and an empty list when none
        // do.
        return shuffledCharacters.GetRange(0, Math.Min(shuffledCharacters.Count, 3));
    }
    
    public async Task<List<ShopTotalSupplyCloudData>> GetShopPurchaseCounts()
    {
        var shopDatas = await gameDataService.GetShopDatas();
        var dateTimeFrom = DateTime.UtcNow;
        // An entry with no StartDate is always open. With a StartDate it must have started, and
        // with a Duration it stays open until StartDate plus that many days; for example, start on
        // day 1 with duration 7 is open through the same time on day 8.
        var queryStoreItemIds = shopDatas.Where(x =>
                x.IsEnabled && x.TotalSupply > 0
                            && (x.StartDate is { } ? x.StartDate <= dateTimeFrom
                            && (x.Duration is { } ? x.StartDate.Value.AddDays(x.Duration.Value)  >= dateTimeFrom : true) : true))
                        .Select(x=>x.StoreItemID);
        
        var queryResult = await dbContext.PlayerPurchases.Where(x =>
            EconomyConstants.SHOP_TRANSACTION_TYPES.Contains(x.TransactionType)
            && queryStoreItemIds.Contains(x.Item))
            .Select(x=> new {x.Item, x.Date, x.LastPurchaseDate, x.PurchasesCount}).ToListAsync();
        
        var result = new List<ShopTotalSupplyCloudData>();
        // The window filter is applied again here, and entries without purchase rows are left out
        // rather than reported with zero.
        foreach (var shopData in shopDatas.Where(x =>
                     x.IsEnabled && x.TotalSupply > 0
                                 && (x.StartDate is { } ? x.StartDate <= dateTimeFrom
                                 && (x.Duration is { } ? x.StartDate.Value.AddDays(x.Duration.Value) >= dateTimeFrom : true) : true)))
        {
            var rows = queryResult.Where(x => x.Item == shopData.StoreItemID);
            if (rows.Any())
            {
                result.Add(new ShopTotalSupplyCloudData
                {
                    StoreItemId = shopData.StoreItemID,
                    TotalPurchaseCount = rows.Sum(x => x.PurchasesCount),
                });
            }
        }

        return result;
    }
    
    public async Task<List<ShopInfoCloudData>> GetUserPurchaseCounts(string userId)
    {
        var dateTimeFrom = DateTime.UtcNow;
        var shopDatas = await gameDataService.GetShopDatas();
        // Unlike the global totals, this does not require TotalSupply above zero.
        var queryStoreItemIds = shopDatas.Where(x =>
                x.IsEnabled
                && (x.StartDate is { } ? x.StartDate <= dateTimeFrom
                && (x.Duration is { } ? x.StartDate.Value.AddDays(x.Duration.Value) >= dateTimeFrom : true) : true))
            .Select(x=>x.StoreItemID);
        
        var queryResult = await dbContext.PlayerPurchases.Where(x =>
                EconomyConstants.SHOP_TRANSACTION_TYPES.Contains(x.TransactionType)
                && x.AccountId == userId
                && queryStoreItemIds.Contains(x.Item))
                .Select(x => new{x.Item, x.Date, x.LastPurchaseDate, x.PurchasesCount}).ToListAsync();
        
        var result = new List<ShopInfoCloudData>();
        foreach (var shopData in shopDatas.Where(x =>
                     x.IsEnabled &&
                     (x.StartDate is { } ? x.StartDate <= dateTimeFrom
                     && (x.Duration is { } ? x.StartDate.Value.AddDays(x.Duration.Value)  >= dateTimeFrom : true) : true)))
        {
            // For daily-limited entries, only rows dated on or after the StartDate's day count, or
            // on or after today when StartDate is null.
            var rows = queryResult.Where(x => x.Item == shopData.StoreItemID
                                              && (shopData.IsPurchaseLimitDaily ? x.Date  >= DateOnly.FromDateTime(shopData.StartDate ?? dateTimeFrom) : true));
            if (rows.Any())
            {
                result.Add(new ShopInfoCloudData
                {
                    StoreItemId = shopData.StoreItemID,
                    PurchaseCount = rows.Sum(x=>x.PurchasesCount),
                    PurchaseDateTicks = rows.Max(x=>x.LastPurchaseDate).Ticks
                });
            }
        }

        return result;
    }
}
