/*
 * Spends and grants items for store transactions on a shared StoreService. BurnItems splits the
 * requested items into blockchain tokens (those with a BlockchainItems row) and plain inventory
 * items. It lowers the inventory rows in the database first, then sends the token burns to the
 * external client. GetRewardToQueue fills the reward lists of the same StoreServiceDto from its
 * reward pools via ApplyRewardPool, scales amounts with ApplyItemMultipliers, and wraps the whole
 * dto as a pending RewardToSend. Pools and multipliers are cleared once applied, so the serialized
 * dto no longer lists them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using WelsaLor.Data;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto;
using Common.Dto.GameData;
using Common.Dto.Inventory;
using Common.Dto.Store;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VerkoSdk;
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.Core;
using VerkoSdk.ApiModels.GameEconomy;
using VerkoSdk.Enums;

namespace WelsaLor.Services
{
    public partial class StoreService
    {
        /// <summary>
        /// Returns the items actually burned in Data. On failure ErrorCode is set, and Data may
        /// still list burns that already took effect.
        /// </summary>
        private async Task<BaseResponse<List<GameItemsDto>>> BurnItems(string accountId, string description, IEnumerable<GameItemNameAmountDto> burnItems)
        {
            var response = new BaseResponse<List<GameItemsDto>>
            {
                Data = new List<GameItemsDto>()
            };

            try
            {
                var items = await gameDataService.GetGameItems();

                // These names limit the BlockchainItems query to the requested items.
                var burnItemNames = burnItems.Select(x => x.item_name).ToList();
                // The inner Join drops any requested name missing from game data. GroupJoin plus
                // DefaultIfEmpty is a left join, so an item with no BlockchainItems row gets a
                // null TokenId. An item with two such rows yields two entries, each with the full
                // quantity. The result is lazy, so the in-memory join runs again each time the two
                // filters below are enumerated.
                var gameItemsDto = burnItems
                .Join(
                    items,
                    ird => ird.item_name,
                    i => i.ItemID,
                    (ird, i) => new
                    {
                        ird,
                        i
                    }
                )
                .GroupJoin(
                    dbContext.BlockchainItems.Where(x => burnItemNames.Contains(x.ItemId)).ToList(),
                    a => a.ird.item_name,
                    biRaw => biRaw.ItemId,
                    (a, biJoined) => new
                    {
                        a.ird,
                        biJoined
                    }
                )
                .SelectMany(
                    gr => gr.biJoined.DefaultIfEmpty(), (gr, biToBurn)
                    => new
                    {
                        ItemId = gr.ird.item_name,
                        TokenType = biToBurn?.TokenType,
                        TokenId = biToBurn?.TokenId,
                        Quantity = gr.ird.amount
                    }
                );

                // A non-null TokenId marks an on-chain token. Everything else is burned from the
                // AccountItems inventory.
                var tokensToBurn = gameItemsDto.Where(x => x.TokenId != null);
                var itemsToBurn = gameItemsDto.Where(x => x.TokenId == null);

                if (itemsToBurn.Any())
                {
                    var itemNames = itemsToBurn.Select(x => x.ItemId).ToHashSet();
                    var userItems = dbContext.AccountItems
                        .Where(x => x.AccountId == accountId && itemNames.Contains(x.ItemId))
                        .ToDictionary(x => x.ItemId);

                    // The check fails if any item has no inventory row, or if the summed request
                    // per item exceeds the stock. For example, entries A 3 and A 4 against 5 owned
                    // give 7 > 5, an error. The || short-circuit makes the userItems[g.Key] lookup
                    // run only when every key exists.
                    if (itemNames.Any(x => !userItems.ContainsKey(x)) || itemsToBurn.GroupBy(x => x.ItemId).Any(g => g.Sum(x => x.Quantity) > userItems[g.Key].Quantity))
                    {
                        response.ErrorCode = "SR_Store_UserDoesntHaveEnoughItems";
                        return response;
                    }

                    // Quantities are lowered on the tracked entities in place. Nothing is written
                    // until SaveChanges.
                    foreach (var item in itemsToBurn)
                    {
                        if (userItems.TryGetValue(item.ItemId, out var userItem) && userItem.Quantity >= item.Quantity)
                        {
                            userItem.Quantity -= item.Quantity;

                            response.Data.Add(new GameItemsDto
                            {
                                amount = item.Quantity,
                                item_name = item.ItemId
                            });
                        }
                        else
                        {
                            // Decrements from earlier entries are saved before returning, so they
                            // persist even though an error is returned.
                            if (response.Data.Any())
                            {
                                dbContext.SaveChanges();
                            }
                            logger.LogError($"BurnItems tried to burn {userItem.Quantity} items of type {userItem.ItemId} however user doesn't have them, despite previously checked");
                            response.ErrorCode = "SR_Store_UserDoesntHaveEnoughItems";
                            return response;
                        }
                    }

                    // Inventory changes are committed before any token burn is attempted, so a
                    // later token failure does not roll them back.
                    dbContext.SaveChanges();
                }

                if (tokensToBurn.Any())
                {
                    // Quantity is converted by CrownsToCRTConvert before sending. TokenType comes
                    // from the same BlockchainItems row as the non-null TokenId, hence the
                    // non-null assertion.
                    List<ManageBlockchainItemsDto> transferTo = tokensToBurn.Select(x => new ManageBlockchainItemsDto
                    {
                        amount = CrownsToCRTConvert(x.ItemId, x.Quantity),
                        description = description,
                        userId = accountId,
                        tokenId = x.TokenId,
                        tokenType = (int)x.TokenType!,
                        transactionType = EnumCoreTransactionType.Burn
                    }).ToList();

                    var burnResponse = await verkoClient.ManageBlockchainItems(transferTo);
                    // Successful burn entries are added even if others failed, so Data reports
                    // partial results.
                    response.Data.AddRange(burnResponse.Data.Where(x => !x.isError).Select(x => new GameItemsDto
                    {
                        amount = x.amount,
                        item_name = x.tokenId
                    }));

                    if (burnResponse.IsError ||
                        burnResponse.Data.Any(x => x.isError))
                    {
                        // The message is picked in order: the first failed entry's metadata
                        // message, then the response message, then a fixed default.
                        var msg = burnResponse.Data?.FirstOrDefault(x => x.isError)?.metadata?.message;
                        burnResponse.Message = msg ?? burnResponse.Message ?? "Not enough items to burn";

                        // Only this exact lock message maps to the "burn disabled" code. Any other
                        // failure becomes the generic burn-failed code.
                        response.ErrorCode = burnResponse.Message == "Transaction suspended because of reward distribution lock" ? "SR_Store_BlockchainItemsBurnDisabled" : "SR_Store_BlockchainItemsBurnFailed";
                        response.MessageParameters = new[] { burnResponse.Message };
                        return response;
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                // Any exception gives the generic data/service error. Inventory changes saved
                // earlier stay saved.
                logger.LogError($"BurnItems exception: {ex}");
                response.ErrorCode = "SR_DataOrServiceError";
                response.MessageParameters = new[] { ex.Message };
                return response;
            }
        }

        /// <summary>
        /// Produces a queue record rather than granting anything directly. Any error from the pool
        /// step is passed on without building a record.
        /// </summary>
        public async Task<BaseResponse<RewardToSend>> GetRewardToQueue(StoreServiceDto dto, string eventId, int RewardsLagSecs, bool isGuestUser, int? rank = null)
        {
            var rewardPoolReponse = await ApplyRewardPool(dto);
            if (rewardPoolReponse.IsError())
            {
                return new BaseResponse<RewardToSend>
                {
                    ErrorCode = rewardPoolReponse.ErrorCode,
                    MessageParameters = rewardPoolReponse.MessageParameters,
                };
            }

            // Pools are already expanded into ToReward, so they are cleared to keep them out of
            // the serialized dto.
            dto.RewardPools.Clear();

            // This list holds the same objects as the dto lists. The Select below is lazy and runs
            // at ToArray, after the multipliers, so the summary shows scaled amounts.
            var sendItemAmount = new List<GameItemNameAmountDto>();
            if (dto.ToReward.Items.Count > 0)
                sendItemAmount.AddRange(dto.ToReward.Items);
            if (dto.ToReward.Characters.Count > 0)
                sendItemAmount.AddRange(dto.ToReward.Characters);
            if (dto.ToReward.CharacterSkins.Count > 0)
                sendItemAmount.AddRange(dto.ToReward.CharacterSkins);
            if (dto.ToReward.Weapons.Count > 0)
                sendItemAmount.AddRange(dto.ToReward.Weapons);
            if (dto.BattlePassData.BattlePassTokens.Count > 0)
                sendItemAmount.AddRange(dto.BattlePassData.BattlePassTokens);

            // Only ToReward.Items and ToBurn.Items are scaled. Clearing the multiplier lists
            // afterwards keeps them out of the serialized dto.
            ApplyItemMultipliers(dto, dto.ToBurn, dto.ToReward);
            dto.ItemMultipliers.Clear();
            dto.BurnItemMultipliers.Clear();

            // Each summary entry is "name, amount". Invariant culture keeps the number format the
            // same whatever the server culture.
            IEnumerable<string> rewards = sendItemAmount.Select(x => x.item_name + ", " + x.amount.ToString(CultureInfo.InvariantCulture));

            // The rank is added as one more "rank, N" entry.
            if (rank.HasValue)
                rewards = rewards.Append(nameof(rank) + ", " + rank.Value);

            // The record starts as Pending and becomes due RewardsLagSecs after creation.
            // RewardsJson carries the whole mutated dto.
            var rewardJson = new RewardToSend()
            {
                Rewards = rewards.ToArray(),
                AccountId = dto.AccountId,
                EventId = eventId,
                RewardsJson = JsonConvert.SerializeObject(dto),
                Status = EnumRewardSendStatus.Pending,
                UtcCreated = DateTime.UtcNow,
                UtcRewardTime = DateTime.UtcNow.AddSeconds(RewardsLagSecs),
                TransactionType = dto.TransactionType,
                IsGuestUser = isGuestUser
            };

            return new BaseResponse<RewardToSend>
            {
                Data = rewardJson
            };
        }

        /// <summary>
        /// Expands each reward pool into concrete rewards on itemsData. It stops at the first pool
        /// that fails, after recording a failed RewardExecute operation. Operations already
        /// recorded for earlier pools stay on itemsData, but their drawn items are never added to
        /// the reward lists.
        /// </summary>
        public async Task<BaseResponse> ApplyRewardPool(StoreServiceDto itemsData)
        {
            var RewardPoolItems = new List<PoolItemAmountDto>();

            foreach (var pool in itemsData.RewardPools)
            {
                // Draws pool.Iterations random entries from the named pool.
                var randomItemPools = await gameInventoryService.GetRandomPoolItemsByPoolName(pool.ExecuteToReward, pool.Iterations);
                if (randomItemPools.IsError)
                {
                    FailTransaction(itemsData, EnumOperationType.RewardExecute, itemsData.Description, null, randomItemPools.Message,
                        new GameItemNameAmountDto
                        {
                            item_name = pool.ExecuteToReward,
                            amount = STORE_ITEM_AMOUNT
                        }
                    );
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to execute reward {pool.ExecuteToReward}. Internal message: {randomItemPools.Message}");
                    var responseError = new BaseResponse();
                    responseError.ErrorCode = "SR_Store_RewardPoolFailed";
                    responseError.MessageParameters = new[] { randomItemPools.Message };
                    return responseError;
                }

                RewardPoolItems.AddRange(randomItemPools.Data);
                // Each successful pool is logged as one RewardExecute operation of
                // STORE_ITEM_AMOUNT, whatever the number of iterations.
                AddItemOperations(itemsData, EnumOperationType.RewardExecute, itemsData.Description, null,
                    new GameItemNameAmountDto
                    {
                        item_name = pool.ExecuteToReward,
                        amount = STORE_ITEM_AMOUNT
                    }
                );
            }

            // Draws are grouped by RewardType. Types other than the five handled below are
            // dropped.
            var poolTypes = RewardPoolItems
                .GroupBy(x => x.PoolItem.RewardType)
                .ToDictionary(x => x.Key);

            if (poolTypes.TryGetValue("item", out var itemPool))
            {
                itemsData.ToReward.Items.AddRange(
                    itemPool.Select(x => new GameItemsDto
                    {
                        amount = x.Amount,
                        item_name = x.PoolItem.RewardID,
                        Chance = x.PoolItem.Chance
                    })
                );
            }

            // Weapons from pools are always granted at level 1.
            if (poolTypes.TryGetValue("weapon", out var weaponPool))
            {
                itemsData.ToReward.Weapons.AddRange(
                    weaponPool.Select(x => new GameWeaponDto()
                    {
                        amount = x.Amount,
                        item_name = x.PoolItem.RewardID,
                        Level = 1
                    })
                );
            }

            if (poolTypes.TryGetValue("character", out var characterPool))
            {
                itemsData.ToReward.Characters.AddRange(
                    characterPool.Select(x => new GameCharacterDto()
                    {
                        amount = x.Amount,
                        item_name = x.PoolItem.RewardID
                    })
                );
            }

            if (poolTypes.TryGetValue("battlePassToken", out var battlePassPool))
            {
                itemsData.BattlePassData.BattlePassTokens.AddRange(
                    battlePassPool.Select(x => new GameBattlePassDto()
                    {
                        amount = x.Amount,
                        item_name = x.PoolItem.RewardID
                    })
                );
            }

            // Only the presence of a vipSubscription draw matters. Its amount and reward ID are
            // not used.
            if (poolTypes.TryGetValue("vipSubscription", out var vipSubsriptionPool))
            {
                itemsData.AddVipSubscription = true;
            }


            return new BaseResponse();
        }

        /// <summary>
        /// Multiplies matching reward and burn amounts in place. Only the first entry with a
        /// matching name is scaled. Several multipliers for one item compound. For example, amount
        /// 3 with multiplier 1.5 gives 4.5, or 4 when NeedToConvertInteger truncates it with the
        /// int cast.
        /// </summary>
        public void ApplyItemMultipliers(StoreServiceDto itemsData, BurnRewardDeltas toBurn, BurnRewardDeltas toReward)
        {
            foreach (var mul in itemsData.ItemMultipliers)
            {
                var item = toReward.Items.FirstOrDefault(x => x.item_name == mul.ItemId);
                if (item != null)
                {
                    item.amount *= mul.Multiplier;
                    if (mul.NeedToConvertInteger)
                    {
                        item.amount = (int)item.amount;
                    }
                }
            }
            // Burn multipliers work the same way, but on toBurn.Items.
            foreach (var mul in itemsData.BurnItemMultipliers)
            {
                var item = toBurn.Items.FirstOrDefault(y => y.item_name == mul.ItemId);
                if (item != null)
                {
                    item.amount *= mul.Multiplier;
                    if (mul.NeedToConvertInteger)
                    {
                        item.amount = (int)item.amount;
                    }
                }
            }
        }
    }
}
