/*
 * Handles three store operations. It credits battle pass token rewards for each running battle
 * pass event, optionally adding doubler tokens by queuing owned doubler items for burning. It
 * grants a VIP subscription by setting an end date from a game constant. It stores a newly
 * selected account loadout. UpdateBattlePassReward changes the caller's toBurn and
 * missionParameters objects and the battle pass entities returned by GetBattlePass, but it never
 * calls SaveChangesAsync itself.
 */
using System.Text.Json;
using WelsaLor.Data;
using Common.Data;
using static Common.Data.GameDataContext;
using Common.Dto;
using static Common.Dto.GameData.Player;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using WelsaLor.Data.Entities;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common;
using Common.Dto.GameData;
using Common.Dto.Player;
using Common.Dto.Store;
using Common.Services;
using Common.Services.IapValidator;
using Microsoft.EntityFrameworkCore;
using VerkoSdk;
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.GameEconomy;
using PlayerPurchases = Common.Data.Entities.GameContext.PlayerPurchases;

namespace WelsaLor.Services;

public partial class StoreService
{
    /// <summary>
    /// Walks every running battle pass event and returns the list of token changes it applied. Any
    /// error return stops the loop, but changes already made to earlier events' battle pass
    /// entities and to toBurn remain in place.
    /// </summary>
    private async Task<BaseResponse<List<BattlePassChanges>>> UpdateBattlePassReward(string accountId, ChangeBattlePassDataDto battlePassDto, BurnRewardDeltas toBurn, InventoryChanges result, MissionParameters missionParameters)
    {
        var battlePassEvents = await GetActualBattlePassEvents();
        // Treats both a null and an empty event list as SR_EventNotFound, so nothing is credited.
        if (battlePassEvents == null || battlePassEvents.Count == 0)
        {
            logger.LogError("UpdateBattlePassReward cannot get a running enabled battle pass event");
            return new BaseResponse<List<BattlePassChanges>>
            {
                ErrorCode = "SR_EventNotFound"
            };
        }

        var BPChanges = new List<BattlePassChanges>();

        foreach (var battlePassEvent in battlePassEvents)
        {
            var battlePassEnergyItem = await gameDataService.GetEventSetup(battlePassEvent.EventID, "event_battlepass_token_energy_itemID");

            // A missing energy item setup only logs and skips this event. A missing doubler setup
            // further down aborts the whole call instead.
            if (battlePassEnergyItem == null)
            {
                logger.LogError($"UpdateBattlePassReward failed to get event setup for eventId {battlePassEvent.EventID}, eventSetupId - event_battlepass_token_energy_itemID");
            }
            else
            {
                //Battle Pass energy reward
                var itemAmount = battlePassDto.BattlePassTokens.FirstOrDefault(x => x.item_name == battlePassEnergyItem.StatValue);
                // If the submitted tokens contain no entry for this event's energy item, the event
                // is skipped without reading or refreshing its battle pass.
                if (itemAmount != null)
                {
                    var battlePass = await GetBattlePass(accountId, battlePassEvent.EventID);
                    
                    // Energy is refreshed before TokenEnergy is read below, so the cap uses the
                    // current value. A failed refresh aborts the whole call with the refresh's
                    // error code and parameters.
                    var battlePassRefreshResult = await UpdateBattlePassEnergy(battlePass);

                    if (battlePassRefreshResult.IsError())
                    {
                        logger.LogError($"UpdateBattlePassReward failed to update battle pass energy for account {accountId} with eventId = {battlePassEvent.EventID}");
                        return new BaseResponse<List<BattlePassChanges>>
                        {
                            ErrorCode = battlePassRefreshResult.ErrorCode,
                            MessageParameters = battlePassRefreshResult.MessageParameters
                        };
                    }

                    // The credit is capped by the energy available. For example, TokenEnergy 30
                    // and an item amount of 50 give rewardToken 30, which leaves energy at 0 and
                    // raises collected by 30.
                    var rewardToken = Math.Min(battlePass.TokenEnergy, (int)itemAmount!.amount);

                    // Zero or negative energy or amount credits nothing, so no change is recorded
                    // and no tier score is added.
                    if (rewardToken <= 0)
                    {
                        logger.LogInformation($"UpdateBattlePassReward token energy: {battlePass.TokenEnergy} or item amount {itemAmount.amount} value below zero, account: {accountId} eventId: {battlePassEvent.EventID}");
                    }
                    else
                    {
                        battlePass.TokenEnergy -= rewardToken;
                        battlePass.TokenCollected += rewardToken;
                        
                        BPChanges.Add(new BattlePassChanges
                        {
                            EventId = battlePass.EventId,
                            ItemId = battlePassEnergyItem.StatValue,
                            Amount = rewardToken,
                        });

                        //Battle Pass Token Doubler
                        if (battlePassDto.IsBattlePassDoublerEnabled)
                        {
                            // The doubler setup is looked up only when the doubler flag is set and
                            // a positive reward was credited. If it is missing, the energy already
                            // moved on this entity is not rolled back.
                            var battlePassDoublerItem = await gameDataService.GetEventSetup(battlePassEvent.EventID, "event_battlepass_token_energy_doubler_itemID");

                            if (battlePassDoublerItem == null)
                            {
                                logger.LogError($"UpdateBattlePassReward failed to get event setup for eventId {battlePassEvent.EventID}, eventSetupId - event_battlepass_token_energy_doubler_itemID");
                                return new BaseResponse<List<BattlePassChanges>>
                                {
                                    ErrorCode = "SR_EventNotFound"
                                };
                            }

                            var ownedTokenItemResult = await gameInventoryService.GetUserItem(accountId, battlePassDoublerItem.StatValue);
                            
                            //check how many doubler items are left after deducting the pending burns
                            var burnTokenPendingCount = toBurn.Items.Where(x => x.item_name == battlePassDoublerItem.StatValue).Sum(x => x.amount);
                            // Subtracting burns already queued in toBurn, including those added
                            // for earlier events in this loop, keeps the same doubler items from
                            // being spent twice. For example, 5 owned, 2 pending and a reward of
                            // 10 give min(3, 10) = 3 extra tokens and 3 more items queued to burn.
                            // An inventory lookup error silently skips the doubler.
                            if (!ownedTokenItemResult.IsError() && ownedTokenItemResult.Data.Quantity - burnTokenPendingCount > 0)
                            {
                                var toBurnToken = Math.Min((int)(ownedTokenItemResult.Data.Quantity - burnTokenPendingCount), rewardToken);
                                // Doubler tokens raise TokenCollected without spending
                                // TokenEnergy, so at most one doubler item is burned per rewarded
                                // token.
                                battlePass.TokenCollected += toBurnToken;
                                toBurn.Items.Add(new GameItemsDto
                                {
                                    amount = toBurnToken,
                                    item_name = battlePassDoublerItem.StatValue,
                                });

                                BPChanges.Add(new BattlePassChanges
                                {
                                    EventId = battlePass.EventId,
                                    ItemId = battlePassDoublerItem.StatValue,
                                    Amount = toBurnToken,
                                });
                            }
                        }

                        // The tier count is taken after both the energy credit and any doubler
                        // credit. It is added to the mission score for each event that credited
                        // tokens.
                        var completedTier = await CompletedBattlePassTierCount(battlePass);
                        missionParameters.AddScore("meta_battlepass_reach_tier", completedTier);
                    }

                }
            }
        }
        
        // An empty list is returned when events exist but none credited tokens.
        return new BaseResponse<List<BattlePassChanges>>
        {
            Data = BPChanges
        };
    }
    
    /// <summary>
    /// Replaces any earlier VIP end date with the current UTC time plus the configured duration, so
    /// the time is not added on top of an active subscription. An unknown account returns
    /// SR_AccountNotFound without touching the constants.
    /// </summary>
    public async Task<BaseResponse<PlayerAccount>> AddVIPSubscription(string accountId)
    {
        var account = await dbContext.PlayerAccounts.FirstOrDefaultAsync(x => x.AccountId == accountId);

        if (account == null)
        {
            return new BaseResponse<PlayerAccount>
            {
                ErrorCode = "SR_AccountNotFound"
            };
        }
        
        var constants = await gameDataService.GetConstants();

        // For example, a duration constant of 30 sets the end date to 30 days after the current
        // UTC time.
        account.VIPSubscriptionEndDate = DateTime.UtcNow.AddDays((double)constants["vip_subscription_duration_days"]);

        await dbContext.SaveChangesAsync();

        return new BaseResponse<PlayerAccount>
        {
            Data = account
        };
    }

    /// <summary>
    /// Always inserts a new loadout row rather than updating an existing one. The previously
    /// selected row is deselected and the new row is marked selected, and both changes are saved by
    /// the same SaveChangesAsync call.
    /// </summary>
    public async Task<SetAccountLoadoutResponse> SetAccountLoadOut(string accountId, AccountLoadoutRequest request)
    {
        try
        {
            var accountLoadout = request.GetAccountLoadout();
            accountLoadout.AccountId = accountId;

            var currentLoadout = await dbContext.AccountLoadouts.Where(x => x.AccountId == accountId && x.IsSelected)
                .FirstOrDefaultAsync();
            
            // Only the first selected loadout found is cleared. If no loadout is selected, the new
            // one simply becomes the selected one.
            if (currentLoadout != null) currentLoadout.IsSelected = false;
            
            // The character is selected before anything is saved. If this call throws, the
            // exception is caught below and nothing in dbContext is saved here.
            await characterService.SelectCharacter(accountId, request.CharacterId);
            
            // These assignments overwrite whatever GetAccountLoadout put in these fields, so the
            // request values are the ones stored.
            accountLoadout.CharacterId = request.CharacterId;
            accountLoadout.Weapon = request.Weapon;
            accountLoadout.Emote1 = request.Emote1;
            accountLoadout.Emote2 = request.Emote2;
            accountLoadout.Emote3 = request.Emote3;
            accountLoadout.Emote4 = request.Emote4;
            accountLoadout.Emote5 = request.Emote5;
            accountLoadout.Emote6 = request.Emote6;
            accountLoadout.Spawn = request.Spawn;
            accountLoadout.Death = request.Death;
            accountLoadout.FrameIconId = request.FrameIconId;
            accountLoadout.NameColorId = request.NameColorId;
            accountLoadout.PortraitIconId = request.PortraitIconId;
            accountLoadout.IsSelected = true;
            
            dbContext.AccountLoadouts.Add(accountLoadout);
            // The generated Id used in the response is read after this save.
            await dbContext.SaveChangesAsync();
            
            return new SetAccountLoadoutResponse
            {
                LoadOutId = accountLoadout.Id,
                Loadout = new AccountLoadoutDto(accountLoadout)
            };
        }
        catch (Exception ex)
        {
            // Every exception is turned into SR_DataOrServiceError, with the exception message
            // passed as the single message parameter.
            logger.LogError("SetAccountLoadout " + ex.ToString());
            var result = new SetAccountLoadoutResponse();
            result.ErrorCode = "SR_DataOrServiceError";
            result.MessageParameters = new[] { ex.Message };
            return result;
        }
    }

    private static readonly int STORE_ITEM_AMOUNT = 1;
    private static readonly int RECEIPT_AMOUNT = 1;
}
