/*
 * Grants reward items to an account and regenerates battle-pass token energy. RewardItems matches
 * the requested items against game item data and splits them by whether a blockchain item row
 * exists. Items without a row are added to the account's item rows and saved. Items with a row go
 * through the Verko client, and a failure there becomes an error code on the response.
 * UpdateBattlePassEnergy reads the event setups for the regeneration period, amount and cap, then
 * changes the given battle pass in place without saving it.
 */
using System.Security.Cryptography;
using WelsaLor.Helpers;
using Common;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto;
using static Common.Dto.GameData.EventCalendar;
using Common.Dto.Store;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using StackExchange.Redis;
using VerkoSdk;
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.GameEconomy;

namespace WelsaLor.Services;

public partial class StoreService
{
  /// <summary>
  /// Granted items are returned in Data. Failures are reported through ErrorCode rather than
  /// thrown, since every exception is caught below.
  /// </summary>
  public async Task<BaseResponse<List<GameItemsDto>>> RewardItems(string accountId, string description,
    IEnumerable<GameItemNameAmountDto> rewardItems)
  {
    var response = new BaseResponse<List<GameItemsDto>> { Data = new List<GameItemsDto>() };

    try
    {
      var gameItems = await gameDataService.GetGameItems();
      var rewardItemNames = rewardItems.Select(x => x.item_name).ToList();

      // The inner join drops reward entries whose item_name has no matching ItemID in game data,
      // so unknown items are skipped without an error.
      var joinedItems = rewardItems.Join(gameItems, x => x.item_name, x => x.ItemID, (item, gameItem) => new { item, gameItem });

      // This is a left join against blockchain item rows. TokenType stays null when no row exists,
      // which sends the item down the database path. If several rows share an ItemId, the item is
      // produced once per row.
      var blockchainItems = joinedItems
        .GroupJoin(dbContext.BlockchainItems.Where(x => rewardItemNames.Contains(x.ItemId)).ToList(),
          x => x.item.item_name, x => x.ItemId, (x, g) => new { Joined = x, Grouped = g })
        .SelectMany(x => x.Grouped.DefaultIfEmpty(), (x, dbItem) => new
        {
          ItemId = x.Joined.item.item_name,
          TokenType = dbItem?.TokenType,
          Name = x.Joined.gameItem.NameID,
          Quantity = x.Joined.item.amount
        });

      var databaseItems = blockchainItems.Where(x => x.TokenType == null);

      if (databaseItems.Any())
      {
        var itemNames = databaseItems.Select(x => x.ItemId).ToList();

        var accountItems =
          dbContext.AccountItems.Where(x => x.AccountId == accountId && itemNames.Contains(x.ItemId))
            .ToDictionary(x => x.ItemId);

        foreach (var dbItem in databaseItems)
        {
          if (accountItems.TryGetValue(dbItem.ItemId, out AccountItem accountItem))
          {
            accountItem.Quantity += dbItem.Quantity;
          }
          else
          {
            accountItem = new AccountItem { AccountId = accountId, ItemId = dbItem.ItemId, Quantity = dbItem.Quantity };
            // The new row is stored in the dictionary so a later duplicate entry adds to it
            // instead of inserting a second row. For example, entries of 5 and 3 for a new item
            // give one row with 8.
            accountItems[dbItem.ItemId] = accountItem;
            dbContext.AccountItems.Add(accountItem);
          }

          response.Data.Add(new GameItemsDto { amount = dbItem.Quantity, item_name = dbItem.ItemId });
        }

        if (response.Data.Any())
        {
          dbContext.SaveChanges();
        }
      }

      var blockchainItemsToDistribute = blockchainItems.Where(x => x.TokenType != null);
      if (blockchainItemsToDistribute.Any())
      {
        // Each amount is converted by CrownsToCRTConvert before it is sent.
        var manageBlockchainItems = blockchainItemsToDistribute.Select(x => new ManageBlockchainItemsDto
        {
          account_id = accountId,
          item_name = x.ItemId,
          amount = CrownsToCRTConvert(x.ItemId, x.Quantity),
          token_type = x.TokenType,
          description = description
        }).ToList();

        var result = await verkoClient.ManageBlockchainItems(manageBlockchainItems);

        // Non-blockchain results are added before the failure check, so an error response can
        // still list granted items.
        response.Data.AddRange(result.Data.Where(x => !x.metadata.is_blockchain).Select(x => new GameItemsDto { amount = x.amount, item_name = x.item_name}));

        // Database rewards were already saved by this point, so a blockchain failure does not undo
        // them.
        if (result.IsError || result.Data.Any(x => x.status != "success"))
        {
          result.Message = result.Data?.FirstOrDefault(x => x.status != "success")?.metadata?.message ?? result.Message;
          // The distribution-lock message gets its own "disabled" code. Any other message maps to
          // the generic failure code.
          response.ErrorCode = result.Message == "Transaction suspended because of reward distribution lock"
            ? "SR_Store_BlockchainItemsRewardDisabled"
            : "SR_Store_BlockchainItemsRewardFailed";
          response.MessageParameters = new[] { result.Message };
          return response;
        }

        foreach (var item in blockchainItemsToDistribute)
        {
          logger.LogInformation("RewardItems rewarded on core {Amount} of {Item}, acc: {AccountId}", item.Quantity, item.ItemId, accountId);
        }
      }

      return response;
    }
    catch (Exception e)
    {
      logger.LogError("RewardItems exception: {Exception}", e);

      response.ErrorCode = "SR_DataOrServiceError";
      response.MessageParameters = new[] { e.Message };
      return response;
    }
  }

  public async Task<BaseResponse> UpdateBattlePassEnergy(BattlePass battlePass)
  {
    var eventSetups = await gameDataService.GetEventSetups(battlePass.EventId);
    await gameDataService.IsFeatureEnabled("featureunlock_eventID_vipsubscription");

    var energyRegenerationHours = eventSetups.Data.FirstOrDefault(x =>
      x.StatType == "event_battlepass_token_energy_regeneration_hours")?.StatValue;
    var energyRegenerationAmountSetup = eventSetups.Data.FirstOrDefault(x =>
      x.StatType == "event_battlepass_token_energy_regeneration_amount");
    var maxEnergySetup = battlePass.Account.HasVIPSubscription() || battlePass.HasOneOfThePremiumPass()
      ? eventSetups.Data.FirstOrDefault(x =>
        x.StatType == "event_battlepass_token_energy_paid_max")
      : eventSetups.Data.FirstOrDefault(x =>
        x.StatType == "event_battlepass_token_energy_max");

    // A missing or non-integer setup returns an error before the battle pass is changed.
    if (!int.TryParse(energyRegenerationHours, out int hours) ||
        !int.TryParse(energyRegenerationAmountSetup?.StatValue, out int amount) ||
        !int.TryParse(maxEnergySetup?.StatValue, out int maxEnergy))
    {
      logger.LogError($"UpdateBattlePassEnergy EventSetups error data, eventId - {battlePass.EventId}");
      return new BaseResponse { ErrorCode = "SR_EventHasBrokenSetups" };
    }

    // On the first call the clock starts now, so no energy is granted for earlier time.
    DateTime lastUpdated = battlePass.LastTokenUpdated ?? DateTime.UtcNow;
    if (!battlePass.LastTokenUpdated.HasValue)
    {
      battlePass.LastTokenUpdated = lastUpdated;
    }

    // Below the cap, LastTokenUpdated advances by the whole periods counted, so each period adds
    // its energy once.
    if (battlePass.TokenEnergy < maxEnergy)
    {
      // Whole regeneration periods since the last update, each adding amount; with hours 4 and 10
      // elapsed, (int)2.5 gives 2 periods. The fraction is carried forward to the next call.
      double elapsedPeriods = (DateTime.UtcNow - battlePass.LastTokenUpdated.Value).TotalHours / hours;
      battlePass.TokenEnergy = Math.Min(maxEnergy, battlePass.TokenEnergy + ((int)elapsedPeriods * amount));
      battlePass.LastTokenUpdated = battlePass.LastTokenUpdated.Value.AddHours((int)elapsedPeriods * hours);
    }

    // Once at the cap, the clock is reset to now. Time spent capped is then not credited as soon
    // as energy drops below the cap.
    if (battlePass.TokenEnergy >= maxEnergy)
    {
      battlePass.LastTokenUpdated = DateTime.UtcNow;
    }

    // The success response carries no data. The new values exist only on the battlePass object
    // that was passed in.
    return new BaseResponse();
  }
}
