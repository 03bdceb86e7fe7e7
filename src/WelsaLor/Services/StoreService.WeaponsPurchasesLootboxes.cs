/*
 * Part of the store service that dismantles account weapons, keeps daily per-player purchase
 * totals, fills earned lootbox slots, reads battle pass progress and turns lootbox fragment
 * rewards into earned lootboxes. Every method works through the shared dbContext and logger, and
 * most also use gameDataService for game configuration. DismantleWeapons checks the whole request
 * first, burns NFT-backed weapons through verkoClient one at a time, then marks weapons Dismantled
 * and saves once. IncreasePlayerPurchaseValues loads today's aggregate rows once and passes them
 * to IncreaseOnePlayerPurchaseValue, which updates or adds rows without saving.
 * UpdateLootboxFragmentReward only edits the burn and reward lists and counters it is given.
 */
using AutoMapper;
using Common;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.GameData;
using Common.Dto.Store;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using System.Transactions;
using VerkoSdk;
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.GameEconomy;
using VerkoSdk.Interfaces.ClassicSdk;

namespace WelsaLor.Services
{
    public partial class StoreService
    {
        /// <summary>
        /// Returns the weapons it dismantled in Data. On any validation problem it returns an
        /// ErrorCode and the rejected ids, and it changes nothing.
        /// </summary>
        public async Task<BaseResponse<List<AccountWeapon>>> DismantleWeapons(string accountId, List<RewardDismantleWeaponDto> dismantleWeapons)
        {
            BaseResponse<List<AccountWeapon>> result = new BaseResponse<List<AccountWeapon>>() { Data = new List<AccountWeapon>() };
            try
            {
                // This is a deferred query over dismantleWeapons. It is enumerated again by the
                // database Contains, by Count() and inside GetErrorCodeForWeaponManagement.
                IEnumerable<long> weaponIds = dismantleWeapons.Select(x => x.Id);
                List<AccountWeapon> weapons = dbContext.AccountWeapons.Where(x => weaponIds.Contains(x.Id)
                                                                && x.AccountId == accountId
                                                                && WeaponService.weaponOkStatuses.Contains(x.Status)).ToList();

                // Every requested id must match a weapon of this account in an ok status. Example:
                // a request for [5, 7] where only 5 qualifies compares 2 with 1 and returns the
                // error with MessageParameters ["7"]. A request that repeats an id also fails
                // here, because the query returns each row only once.
                if (weapons.Count != weaponIds.Count())
                {
                    result.ErrorCode = GetErrorCodeForWeaponManagement(weaponIds, weapons, accountId);
                    result.MessageParameters = dismantleWeapons.Where(x => !weapons.Any(y => y.Id == x.Id))
                        .Select(x => x.Id.ToString()).ToArray();
                    return result;
                }

                foreach (AccountWeapon weapon in weapons)
                {
                    // Only weapons with a TokenId are burned through the game API. Weapons without
                    // one are only marked Dismantled locally.
                    if (weapon.TokenId != null)
                    {
                        var res = await verkoClient.DismantleNftWeapon(new WeaponsDismantleDto
                        {
                            burn_nfts = new List<WeaponDismantleDto>
                            {
                                new WeaponDismantleDto()
                                {
                                    user_id = accountId,
                                    token_id = weapon.TokenId,
                                    nonce = weapon.Nonce.Value,
                                    description = "Dismantling " + weapon.GameDataId + " for user " + accountId
                                }
                            }
                        });

                        if (res.IsError)
                        {
                            logger.LogWarning($"DismantleWeapons failed to dismantle {weapon.Id} {weapon.TokenId} {weapon?.Nonce} nft due to gameApi side error: {res.Message}");
                            result.ErrorCode = "SR_Store_WeaponMintingFailed";
                            result.MessageParameters = new[] { weapon.Id.ToString() };
                            // The loop stops at the first failed burn. Weapons handled before it
                            // stay in Data and their status change is still saved below, so a
                            // result can carry both an ErrorCode and partial Data.
                            break;
                        }
                    }
                    result.Data.Add(weapon);
                    weapon.Status = EnumNftWeaponStatus.Dismantled;
                }

                // When the first weapon already fails, nothing is saved and Data is empty.
                if (result.Data.Count > 0)
                {
                    dbContext.SaveChanges();
                }
                return result;
            }
            catch (Exception e)
            {
                logger.LogError($"DismantleWeapons exception: {e}");
                result.ErrorCode = "SR_DataOrServiceError";
                result.MessageParameters = new string[] { e.Message };
                return result;
            }
        }

        /// <summary>
        /// Sorts the rejected ids into three groups: owned by another account, in a status not in
        /// WeaponService.weaponPlayableStatuses, or absent from the table. It returns a specific
        /// code only when exactly one group is non-empty.
        /// </summary>
        private string GetErrorCodeForWeaponManagement(IEnumerable<long> weaponIds, IEnumerable<AccountWeapon> weapons, string accountId)
        {
            List<long> weaponsFromOtherAccounts = dbContext.AccountWeapons.Where(x => weaponIds.Contains(x.Id)
                                                                                      && x.AccountId != accountId)
                .Select(x => x.Id).ToList();
            // This query does not filter by account, so a weapon of another account can fall into
            // both this group and the other-owner group.
            List<long> weaponsInNotProcessableStatus = dbContext.AccountWeapons.Where(x => weaponIds.Contains(x.Id)
                                                                                           &&
                                                                                           !WeaponService
                                                                                               .weaponPlayableStatuses
                                                                                               .Contains(x.Status))
                .Select(x => x.Id).ToList();
            // Not found means requested minus found, other-owner and bad-status ids. Example:
            // request [1, 2, 3], found [1], 2 owned elsewhere, 3 absent gives [3].
            var weaponsNotFoundInDb = weaponIds.Except(weapons.Select(x => x.Id).Union(weaponsFromOtherAccounts)
                .Union(weaponsInNotProcessableStatus));

            // This generic code stays when two or more groups apply. Example: 2 owned elsewhere
            // and 3 absent fails both inner checks and returns SR_Store_WeaponWrongDismantleData.
            string errorCode = "SR_Store_WeaponWrongDismantleData";
            if (weaponsFromOtherAccounts.Count > 0)
            {
                // The Count > 0 guard keeps the seedless Aggregate off an empty sequence.
                logger.LogWarning($"DismantleWeapons failed to dismantle {weaponsFromOtherAccounts.Select(x => x.ToString()).Aggregate((x, y) => x + ", " + y)} due to different owner");
                if (weaponsInNotProcessableStatus.Count == 0 && !weaponsNotFoundInDb.Any())
                {
                    errorCode = "SR_Weapons_UserDoesntHaveWeapon";
                }
            }

            if (weaponsInNotProcessableStatus.Count > 0)
            {
                logger.LogWarning($"DismantleWeapons failed to dismantle {weaponsInNotProcessableStatus.Select(x => x.ToString()).Aggregate((x, y) => x + ", " + y)} due to weapons in unworkable statuses");
                if (weaponsFromOtherAccounts.Count == 0 && !weaponsNotFoundInDb.Any())
                {
                    errorCode = "SR_Weapons_WeaponIsntYetProcessed";
                }
            }

            if (weaponsNotFoundInDb.Any())
            {
                logger.LogWarning($"DismantleWeapons failed to dismantle {weaponsNotFoundInDb.Select(x => x.ToString()).Aggregate((x, y) => x + ", " + y)} because they don't exist in db");
                if (weaponsInNotProcessableStatus.Count == 0 && weaponsFromOtherAccounts.Count == 0)
                {
                    errorCode = "SR_Weapons_WeaponNotFound";
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Upserts one aggregate row keyed by (item, operation type) from existingRows. The first
        /// hit creates a row with count 1 and the given amount, and later hits add to that row.
        /// </summary>
        private void IncreaseOnePlayerPurchaseValue(string? ItemId, string userId, DateTime transCreated, DateOnly date, 
            EnumOperationType operType, 
            EnumTransactionType transType, decimal itemAmount,
             Dictionary<(string, EnumOperationType), Common.Data.Entities.GameContext.PlayerPurchases> existingRows)
        {
            // New rows are not put back into existingRows. A second call with the same key in the
            // same batch therefore adds another new row instead of updating the first.
            if(!existingRows.TryGetValue((ItemId, operType), out Common.Data.Entities.GameContext.PlayerPurchases purchaseRow))
            {
                purchaseRow = new Common.Data.Entities.GameContext.PlayerPurchases
                {
                    AccountId = userId,
                    LastPurchaseDate = transCreated,
                    Date = date,
                    OperationType = operType,
                    TransactionType = transType,
                    Item = ItemId,
                    PurchasesCount = 1,
                    PurchasesAmount = itemAmount
                };
                // The row is only tracked here. It is written when dbContext is saved.
                dbContext.PlayerPurchases.Add(purchaseRow);
                return;
            }
            // LastPurchaseDate takes the latest transaction time, while Date stays the day bucket
            // the row was loaded for.
            purchaseRow.LastPurchaseDate = transCreated;
            ++purchaseRow.PurchasesCount;
            purchaseRow.PurchasesAmount += itemAmount;
        }
        /// <summary>
        /// Records a store purchase, burned items and rewarded items into today's aggregates, each
        /// under its own operation type. It does not save.
        /// </summary>
        private void IncreasePlayerPurchaseValues(string userId, EnumTransactionType enumTransactionType, 
            DateTime transCreated, string? storeItemId = null, IEnumerable<GameItemsDto>? toBurn = null, IEnumerable<GameItemNameAmountDto>? toReward = null)
        {
            // With no store item and no item lists there is nothing to record, so no query runs.
            if(string.IsNullOrEmpty(storeItemId) && toBurn == null && toReward == null)
            {
                return;
            }

            // The day bucket comes from the server's local clock, not from transCreated.
            var dateNow = DateOnly.FromDateTime(DateTime.Now);

            // ToDictionary throws if two rows share an (Item, OperationType) key. This sits
            // outside the try, so that exception reaches the caller.
            var rows = dbContext.PlayerPurchases.Where(x => x.AccountId == userId && x.Date == dateNow
                && x.TransactionType == enumTransactionType).ToDictionary(x => (x.Item, x.OperationType));
            try
            {
                if(!string.IsNullOrEmpty(storeItemId))
                {
                    // A store item purchase always counts with the fixed STORE_ITEM_AMOUNT rather
                    // than a passed amount.
                    IncreaseOnePlayerPurchaseValue(storeItemId, userId, transCreated, dateNow, EnumOperationType.StoreItemPurchase,
                    enumTransactionType, STORE_ITEM_AMOUNT, rows);
                }
                

                if (toBurn != null)
                {
                    foreach (GameItemsDto burnItem in toBurn)
                    {
                        IncreaseOnePlayerPurchaseValue(burnItem.item_name, userId, transCreated, dateNow,
                            EnumOperationType.ItemPayment, enumTransactionType, burnItem.amount, rows);
                    }
                }
                if (toReward != null)
                {
                    foreach (var rewardItem in toReward)
                    {
                        IncreaseOnePlayerPurchaseValue(rewardItem.item_name, userId, transCreated, dateNow,
                            EnumOperationType.ItemReward, enumTransactionType, rewardItem.amount, rows);
                    }
                }
            }
            catch (Exception)
            {
                // The exception is swallowed and its details are not logged. Rows changed before
                // the failure stay tracked.
                logger.LogError($"IncreasePlayerPurchaseValues failed to increase agg value for account {userId}");
            }
        }

        /// <summary>
        /// Puts the next lootbox of the earned cycle into the first free slot of four and advances
        /// the account's cycle counter.
        /// </summary>
        public async Task<OperationResult<EarnedLootbox>> AddEarnedLootbox(string accountId)
        {
            var earnedLootboxes = await dbContext.EarnedLootboxes.Where(x => x.AccountId == accountId).ToListAsync();
            
            if (earnedLootboxes == null)
            {
                earnedLootboxes = new List<EarnedLootbox>();
            }
            
            // A slot is free when it has no row, or when its row has a null LootboxId. Example:
            // slots 1 and 3 filled leaves ["2", "4"], and "2" is used.
            List<string> slotIDs = new List<string>() { "1", "2", "3", "4" };
            foreach (var lootbox in earnedLootboxes)
            {
                if (lootbox.LootboxId != null)
                {
                    slotIDs.Remove(lootbox.SlotId);
                }
            }
            if (slotIDs.Count <= 0)
            {
                return new OperationResult<EarnedLootbox>
                {
                    IsError = true,
                    Message = "SR_LootboxAddFull"
                };
            }

            var account = await dbContext.PlayerAccounts.FirstOrDefaultAsync(x => x.AccountId == accountId);
            if (account == null)
            {
                return new OperationResult<EarnedLootbox>
                {
                    IsError = true,
                    Message = "SR_AccountNotFound"
                };
            }
            
            int earnedLootboxCount = account.EarnedLootboxCount;
            var cycleDatas = await gameDataService.GetEarnedLootboxCycle();
            // The modulo wraps the counter onto cycle indexes 1 to Count. Example: 5 entries and a
            // count of 7 gives 7 % 5 + 1 = 3. An empty cycle list makes the modulo throw
            // DivideByZeroException.
            var cycleData = cycleDatas.FirstOrDefault(x => x.Index == (earnedLootboxCount % cycleDatas.Count) + 1);
            
            if(cycleData == null)
            {
                return new OperationResult<EarnedLootbox>
                {
                    IsError = true,
                    Message = "SR_LootboxCycleNotFound"
                };
            }

            string slotId = slotIDs[0];
            int lootboxLevel = await GetLootboxLevel(accountId);

            // A row for a slot emptied earlier is reused, so each slot keeps at most one row.
            var earnedLootbox = earnedLootboxes.FirstOrDefault(x => x.SlotId == slotId);

            if (earnedLootbox == null)
            {
                earnedLootbox = CreateEarnedLootbox(accountId, slotId, cycleData.ItemID, lootboxLevel);

                dbContext.EarnedLootboxes.Add(earnedLootbox);
            }
            else
            {
                earnedLootbox.LootboxId = cycleData.ItemID;
                earnedLootbox.Active = false;
                earnedLootbox.Level = lootboxLevel;
                earnedLootbox.EndTime = DateTime.UtcNow;
            }
            // The counter advances only when a lootbox is actually placed, so the next call takes
            // the next cycle entry.
            account.EarnedLootboxCount++;

            await dbContext.SaveChangesAsync();

            return new OperationResult<EarnedLootbox>
            {
                Data = earnedLootbox
            };
        }

        private EarnedLootbox CreateEarnedLootbox(string accountId, string slotId, string lootboxId, int level)
        {
            return new EarnedLootbox()
            {
                AccountId = accountId,
                SlotId = slotId,
                LootboxId = lootboxId,
                Active = false,
                Level = level,
                EndTime = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Returns the highest LootboxLevel among career tiers whose PointsRequired is within the
        /// player's CareerPoints. Example: tiers (100, level 2) and (500, level 3) with 300 points
        /// gives 2. It returns 1 when the item lookup fails or no tier qualifies, because Max over
        /// an empty nullable sequence yields null.
        /// </summary>
        public async Task<int> GetLootboxLevel(string accountId)
        {
            var careerPoints = await gameInventoryService.GetUserItem(accountId, "CareerPoints");
            if(careerPoints.IsError()) { 
                return 1;
            }
            return (await gameDataService.GetPlayerCareer2()).Where(x => x.LootboxLevel != null && x.PointsRequired <= careerPoints.Data.Quantity).Max(x => x.LootboxLevel) ?? 1;
        }

        private async Task<List<EventCalendar>> GetActualBattlePassEvents()
        {
            DateTime serverTime = DateTime.UtcNow;
            // Keeps only enabled BattlePass events that are running at the current UTC time.
            return (await gameDataService.GetEvents()).Where(x => x.IsRunning(serverTime) && x.EventType == "BattlePass" && x.IsEnabled).ToList();
        }

        /// <summary>
        /// Gets the account's battle pass for the event, or creates and saves one at once. The
        /// starting energy cap comes from the event setup, and int.Parse throws if that value is
        /// not a number.
        /// </summary>
        public async Task<BattlePass> GetBattlePass(string accountId, string? eventID)
        {
            BattlePass? battlePass = await dbContext.BattlePass.Include(x => x.Account).FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventID);

            if (battlePass == null)
            {
                EventCalendar.Setup maxEnergyData = await gameDataService.GetEventSetup(eventID, "event_battlepass_token_energy_max");
                battlePass = BattlePass.Create(accountId, eventID, int.Parse(maxEnergyData.StatValue));
                
                dbContext.BattlePass.Add(battlePass);
                await dbContext.SaveChangesAsync();
            }

            return battlePass;
        }

        /// <summary>
        /// Counts the Free tiers of the event's reward pool whose TotalTokens are no more than the
        /// tokens collected. Example: tiers at 10, 20 and 30 with 25 collected gives 2. It returns
        /// 0 when the pool setup is missing.
        /// </summary>
        public async Task<int> CompletedBattlePassTierCount(BattlePass battlePass)
        {
            var eventSetup = await gameDataService.GetEventSetup(battlePass.EventId, "event_battlepass_rewardPoolID");
            if(eventSetup == null)
            {
                return 0;
            }
            string rewardPoolID = eventSetup.StatValue;

            var battlePasses = await gameDataService.GetBattlePassPools();
            return battlePasses.Where(x => x.PoolID == rewardPoolID && x.PassType == "Free" && !(x.TotalTokens > battlePass.TokenCollected)).Count();
        }

        /// <summary>
        /// Takes the fragment reward out of the reward list. When owned plus new fragments reach
        /// the threshold, it asks for one more earned lootbox and burns the difference between
        /// reward and threshold instead of granting the reward.
        /// </summary>
        private async Task UpdateLootboxFragmentReward(StoreServiceDto itemsData, BurnRewardDeltas toBurn, BurnRewardDeltas toReward, InventoryChanges result)
        {
            GameItemsDto? fragmentRewardDto = toReward.Items.FirstOrDefault(x => x.item_name == "EarnedCantinaBoxFragments");
            if(fragmentRewardDto == null || fragmentRewardDto.amount <= 0)
            {
                return;
            }
            // A fractional amount is truncated by the int cast.
            int fragmentReward = (int)fragmentRewardDto.amount;

            var accountFragment = await dbContext.AccountItems.FirstOrDefaultAsync(x => x.AccountId == itemsData.AccountId && x.ItemId == "EarnedCantinaBoxFragments");
            int fragmentsNeededForLootbox = (int)(await gameDataService.GetConstants())["earnedlootboxfragments_needed_for_lootbox"];

            // Example: 7 owned, reward 5, threshold 10 gives 12 ≥ 10. It burns |5 − 10| = 5,
            // leaving 2, which equals the 12 − 10 overflow.
            if ((accountFragment?.Quantity ?? 0) + fragmentReward >= fragmentsNeededForLootbox)
            {
                itemsData.AddEarnedLootboxCount++;
                result.EarnedLootboxFragments = fragmentReward;

                toBurn.Items.Add(new GameItemsDto() { amount = Math.Abs(fragmentReward - fragmentsNeededForLootbox), item_name = "EarnedCantinaBoxFragments" });
            }
            else
            {
                // Below the threshold the reward is added back as a new entry carrying the
                // truncated amount. The Remove below then leaves only that entry.
                result.EarnedLootboxFragments = fragmentReward;
                toReward.Items.Add(new GameItemsDto() { item_name = "EarnedCantinaBoxFragments", amount = fragmentReward });
            }

            // This runs in both branches, so the original fragment entry never reaches the reward
            // list.
            toReward.Items.Remove(fragmentRewardDto);
        }

    }
}
