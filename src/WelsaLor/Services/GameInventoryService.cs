/*
 * Reads a player's inventory and rolls random rewards from configured reward pools. Inventory
 * reads combine three sources: the item catalogue from gameDataService, per-account quantities in
 * AccountItems, and balances fetched through verkoClient for items that BlockchainItems maps to a
 * token and collection. Crown balances are multiplied by 100. Reward rolling starts in
 * GetRandomPoolItemsByPoolName, which hands off to RollEachPoolItem or ChooseOnePoolItem depending
 * on the pool's RNG method. Both expand each hit through CheckPoolItemChildPool, which calls back
 * into GetRandomPoolItemsByPoolName for child pools, and both merge amounts through
 * AddPoolItemToResult. The reward methods catch exceptions and return them as error results that
 * carry the message.
 */
using AutoMapper;
using WelsaLor.Data;
using Common;
using Common.Abstraction.Services;
using Common.Dto;
using Common.Dto.GameData;
using Common.Dto.Inventory;
using Common.Dto.Inventory.Responses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VerkoSdk;
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.GameEconomy;
using VerkoSdk.ApiModels.User;

namespace WelsaLor.Services
{
    public class GameInventoryService
    {
        /// <summary>
        ///     We choose all items, so it's a constant as for now
        /// </summary>
        private const string ITEM_TYPES = "sfts,tokens";

        private readonly VerkoSdk.VerkoClient verkoClient;
        private readonly IGameDataService gameDataService;
        private readonly GameContext gameContext;
        private ILogger<GameInventoryService> logger;

        /// <summary>
        /// The dependencies are only stored here; the service keeps no state of its own between
        /// calls.
        /// </summary>
        public GameInventoryService(
            VerkoClient verkoClient,
            IGameDataService gameDataService,
            GameContext gameContext,
            ILogger<GameInventoryService> logger)
        {
            this.verkoClient = verkoClient;
            this.gameDataService = gameDataService;
            this.gameContext = gameContext;
            this.logger = logger;
        }

        /// <summary>
        /// Unwraps the result without checking IsError; GetGameItems never sets an error, so Data
        /// is always the mapped list.
        /// </summary>
        public async Task<List<ItemShortDto>> GetAllGameItems(string? category = null) =>
            (await GetGameItems(category)).Data;

        private async Task<OperationResult<List<ItemShortDto>>> GetGameItems(string? category)
        {
            var gameItems = await gameDataService.GetGameItems();
            // A null or empty category means no filter, so the whole catalogue is returned.
            if (!string.IsNullOrEmpty(category))
                gameItems = gameItems.Where(x => x.Category == category).ToList();

            var data = gameItems.Select(x => new ItemShortDto
            {
                Id = x.ItemID, IsTradable = x.IsTradable, ItemCategory = x.Category, ItemName = x.NameID
            }).ToList();

            return new OperationResult<List<ItemShortDto>>
            {
                Data = data
            };
        }

        /// <summary>
        ///     Converts CRT to Crowns because we display all currency as crowns but the DB stores blockchain CRT items
        /// </summary>
        /// <param name="tokenId"> item id </param>
        /// <param name="amount"> </param>
        /// <returns></returns>
        private static decimal CRTToCrownsConvert(string tokenId, decimal amount)
        {
            // Matches on the item id passed by callers (BlockchainItems.ItemId), not the chain
            // token id. For example, a Crown balance of 2.5 becomes 250, while any other id is
            // returned unchanged.
            if (tokenId == "Crown")
                return amount * 100;

            return amount;
        }

        public async Task<BaseResponse<List<PlayerItem>>> GetUserItems(string userId, string? category,
            bool getBlockchainItems = true)
        {
            var gameData = await gameDataService.GetGameItems();
            // The filtered catalogue also limits both the account query and the blockchain query
            // below to this category's items.
            if (!string.IsNullOrEmpty(category)) gameData = gameData.Where(x => x.Category == category).ToList();
            var itemIds = gameData.Select(x => x.ItemID).ToList();
            // Rows with zero or negative quantity are dropped. The DB query runs at ToList, and
            // the Join with the catalogue then runs in memory. The result stays a lazy sequence
            // until the final ToList.
            var result = gameContext.AccountItems
                .Where(x => x.AccountId == userId && itemIds.Contains(x.ItemId) && x.Quantity > 0)
                .Select(x => new
                {
                    x.ItemId, x.Quantity
                })
                .ToList()
                .Join(gameData, ai => ai.ItemId,
                    i => i.ItemID, (ai, i) => new PlayerItem
                    {
                        Quantity = ai.Quantity, Name = i.ItemID, DisplayName = i.NameID, Category = i.Category
                    });
            // With getBlockchainItems false, only internal account items are returned, and the VIP
            // cosmetic entry is skipped as well.
            if (!getBlockchainItems) return new BaseResponse<List<PlayerItem>> {Data = result.ToList()};

            // Get Blockchain items
            var sftAndTokenItems = gameContext.BlockchainItems
                .Where(x =>
                    itemIds.Contains(x.ItemId))
                .Select(x => new
                {
                    x.ItemId, x.TokenId, x.Collection
                })
                .ToList()
                .Join(gameData, bi => bi.ItemId,
                    i => i.ItemID, (bi, i) => new
                    {
                        bi.TokenId, bi.Collection, i.Category, bi.ItemId, i.NameID
                    }).ToDictionary(x => x.TokenId);
            // With no mapped blockchain items, the external call is skipped entirely.
            if (sftAndTokenItems.Count > 0)
            {
                // undefined, get all collections, because User can send Item to any of TestNet collections
                var distinctBlockchainCollections = sftAndTokenItems.Values
                    .Select(x => x.Collection)
                    .Where(x => !string.IsNullOrEmpty(x))
                    .Distinct()
                    .ToList();

                // Only one request is made, covering every distinct non-empty collection; the
                // user's balances are then matched back to items by token id.
                var verkoResult = await verkoClient.GetUserSftsAndTokensByApi(new GetUserSftsAndTokensDto
                {
                    sftCollections = distinctBlockchainCollections,
                    userId = userId
                }, ITEM_TYPES);

                // handle error
                if (verkoResult.IsError)
                    return new BaseResponse<List<PlayerItem>>
                    {
                        ErrorCode = "SR_GetUserItemsFailed",
                        MessageParameters = new[] {verkoResult.Message}
                    };

                // Tokens the user holds that have no mapping row are ignored. Union runs lazily
                // and removes duplicates by PlayerItem equality.
                result = result.Union(verkoResult.Data
                    .Where(x => sftAndTokenItems.ContainsKey(x.tokenId))
                    .Select(x => new PlayerItem
                    {
                        Category = sftAndTokenItems[x.tokenId].Category,
                        Name = sftAndTokenItems[x.tokenId].ItemId,
                        DisplayName = sftAndTokenItems[x.tokenId].NameID,
                        Quantity = CRTToCrownsConvert(sftAndTokenItems[x.tokenId].ItemId, x.amount)
                    }));
            }


            // Looked up regardless of category, so the VIP entry is added for any category filter.
            var playerAccount =
                await gameContext.PlayerAccounts.FirstOrDefaultAsync(x =>
                    x.AccountId == userId);
            // A missing player account simply means no VIP entry is added.
            if (playerAccount is not null && playerAccount.HasVIPSubscription())
            {
                // A synthetic cosmetic entry with quantity 1; it has no Category or DisplayName
                // set.
                result = result.Append(new PlayerItem
                {
                    Name = "PlayerProfile_NameColor_Golden", Quantity = 1
                });
            }


            // Enumerating here is what runs the in-memory joins, the Union and the Append built
            // above.
            return new BaseResponse<List<PlayerItem>> {Data = result.ToList()};
        }


        /// <summary>
        ///     Gets user item by type
        /// </summary>
        /// <param name="userId"> </param>
        /// <param name="item"> Item type, ex: CRT </param>
        /// <returns> Returns error if item is not legit </returns>
        public async Task<BaseResponse<PlayerItem>> GetUserItem(string userId, string item)
        {
            var gameData = await gameDataService.GetGameItems();
            // The item must exist in the game catalogue before any storage is read. An unknown id
            // is logged and rejected with SR_ItemNotFound.
            var itemInfo = gameData.Where(x => x.ItemID == item).FirstOrDefault();
            if (itemInfo is null)
            {
                logger.LogError("GetUserItem item not found in gameData - " + item);
                return new BaseResponse<PlayerItem>
                {
                    ErrorCode = "SR_ItemNotFound"
                };
            }

            // Quantity stays at its default until one of the branches below fills it.
            var result = new BaseResponse<PlayerItem>
            {
                Data = new PlayerItem
                {
                    Category = itemInfo.Category, DisplayName = itemInfo.NameID, Name = itemInfo.ItemID
                }
            };

            // The presence of a BlockchainItems mapping decides whether the balance comes from the
            // external service or from AccountItems.
            var blockchainItem = gameContext.BlockchainItems.Where(x => x.ItemId == itemInfo.ItemID)
                .FirstOrDefault();

            if (blockchainItem is null)
            {
                // its an internal item
                var quantity = gameContext.AccountItems
                    .Where(x => x.AccountId == userId && x.ItemId == item)
                    .Select(x => x.Quantity)
                    .FirstOrDefault();
                // When the account has no row for the item, FirstOrDefault yields the default
                // quantity, so the result is zero rather than an error.
                result.Data.Quantity = quantity;
            }
            else
            {
                // its a blockcahin item
                var collection = blockchainItem.Collection;
                // Only the single collection of this item's token is requested.
                var verkoResult = await verkoClient.GetUserSftsAndTokensByApi(new GetUserSftsAndTokensDto
                {
                    sftCollections = new List<string> {collection},
                    userId = userId
                }, ITEM_TYPES);

                // handle error
                if (verkoResult.IsError)
                    return new BaseResponse<PlayerItem>
                    {
                        ErrorCode = "SR_GetUserItemFailed",
                        MessageParameters = new[] {verkoResult.Message}
                    };

                // chech CRT
                var tokenAmount = verkoResult.Data.FirstOrDefault(x => x.tokenId == blockchainItem.TokenId);
                // A token missing from the user's balances counts as 0. Conversion then applies
                // the Crown ×100 rule, so 3 Crown tokens report as 300.
                result.Data.Quantity = CRTToCrownsConvert(blockchainItem.ItemId, tokenAmount?.amount ?? 0);
            }

            return result;
        }

        /// <summary>
        ///     Checks user item amount
        /// </summary>
        /// <param name="userId"> </param>
        /// <param name="item"> </param>
        /// <returns> Returns error if item is not legit </returns>
        public async Task<BaseResponse<bool>> UserHasItem(string userId, string item)
        {
            var itemResult = await GetUserItem(userId, item);
            // Errors from GetUserItem, including an unknown item or an external failure, are
            // passed through with the same code and parameters instead of becoming false.
            if (itemResult.IsError())
            {
                return new BaseResponse<bool>
                {
                    ErrorCode = itemResult.ErrorCode, MessageParameters = itemResult.MessageParameters
                };
            }

            // Any positive quantity counts as owning the item; a fractional Crown-converted amount
            // such as 0.5 also counts.
            return new BaseResponse<bool> {Data = itemResult.Data.Quantity > 0};
        }

        /// <summary>
        /// Entry point for reward rolls and also the recursion target for child pools. Those nested
        /// calls use iterations 1 and the rolled amount as amountMultiplier. Nothing here stops a
        /// pool from reaching itself through its child entries, so pool data must not form cycles.
        /// </summary>
        public async Task<OperationResult<List<PoolItemAmountDto>>> GetRandomPoolItemsByPoolName(
            string rewardPoolId, int iterations, int amountMultiplier = 1)
        {
            var returnData = new OperationResult<List<PoolItemAmountDto>>();

            try
            {
                // Both checks below throw into the catch, so an empty pool comes back as an error
                // result carrying the pool id in the message.
                var poolItems = (await gameDataService.GetRewardPool(rewardPoolId)).ToList();

                if (poolItems == null)
                    throw new Exception($"Missing pool: {rewardPoolId}");
                if (poolItems != null && poolItems.Count() == 0)
                    throw new Exception($"Missing pool items: {rewardPoolId}");

                // Get rewardPoolId based on poolRewardMethod
                var poolRngResult = CommonEnums.PoolRngMethodEnumToEnum(poolItems.First().RNGMethod);

                if (poolRngResult.IsError)
                    throw new Exception(poolRngResult.Message);

                // An RNG value matching neither case leaves returnData as created above: no error
                // and no Data.
                switch (poolRngResult.Data)
                {
                    // Each pool has 'chance' to be rewarded - each poolType result can repeat
                    // example:
                    // | 90% common | eatSultan | 2   | 10000 |
                    // Guarantee at least 10000 CRT from eatSultanoid crafting table
                    case PoolRngMethodEnum.RollEach:
                        // Every entry in the pool is rolled independently, so one iteration can
                        // return several rewards or none.
                        returnData = await RollEachPoolItem(poolItems, iterations, amountMultiplier);
                        break;
                    // Pools with weighted % chance to be rewarded - 'chance' for each item is the summ of 'chance' columns
                    // example:
                    //| 48% choose me   | RandomCommon    | 1   |
                    //| 48% choose me   | RandomUncommon  | 1   |
                    //| 4% choose me    | RandomRare      | 1   |

                    case PoolRngMethodEnum.ChooseOne:
                        // Exactly one entry is picked per iteration by weight, so N iterations
                        // yield N picks before merging.
                        returnData = await ChooseOnePoolItem(poolItems, iterations, amountMultiplier);
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is converted into an error result, so callers, including the
                // recursive call in CheckPoolItemChildPool, must check IsError.
                returnData.IsError = true;
                returnData.Message = e.Message;
                logger.LogError($"GetRandomPoolItemsByPoolName: {e.Message}");
            }

            return returnData;
        }

        private async Task<OperationResult<List<PoolItemAmountDto>>> RollEachPoolItem(
            List<RewardPool> poolItems, int iterations, int amountMultiplier)
        {
            var result = new OperationResult<List<PoolItemAmountDto>>();
            var resultData = new List<PoolItemAmountDto>();

            try
            {
                // Each iteration rolls every entry once, and hits accumulate into the same merged
                // list.
                for (int i = 0; i < iterations; i++)
                {
                    foreach (var poolItem in poolItems)
                        // Chance to receive reward - Roll 100 chance
                        if (poolItem.Chance > new Random().Next(0, 100))
                        {
                            var checkPoolResult = await CheckPoolItemChildPool(poolItem);
                            // A failure in any child expansion aborts the whole roll; partial
                            // results are discarded, and only the message is returned.
                            if (checkPoolResult.IsError)
                                throw new Exception(checkPoolResult.Message);

                            foreach (var item in checkPoolResult.Data)
                            {
                                // merge poolItem if exist in result, because we can have multiple same status rewards in paidPool, ex: player gets 2 rewardUncommon
                                await AddPoolItemToResult(resultData, item);
                            }
                        }
                }

                // Multipliers, 1 is const for all items below
                if (amountMultiplier != 1)
                {
                    // Applied once to the merged totals after all iterations. An entry totalling 3
                    // with multiplier 2 becomes 6, the same as scaling each hit.
                    foreach (var item in resultData)
                    {
                        item.Amount *= amountMultiplier;
                    }
                }

                result.Data = resultData;
            }
            catch (Exception e)
            {
                result.IsError = true;
                result.Message = e.Message;
                logger.LogError($"RollEachPoolItem: {e.Message}");
            }

            return result;
        }

        private async Task<OperationResult<List<PoolItemAmountDto>>> ChooseOnePoolItem(List<RewardPool> poolItems,
            int iterations, int amountMultiplier)
        {
            var result = new OperationResult<List<PoolItemAmountDto>>();
            var resultData = new List<PoolItemAmountDto>();

            try
            {
                // Each iteration makes a fresh weighted pick, so the same entry can be chosen
                // again and its amounts merge.
                for (int i = 0; i < iterations; i++)
                {
                    // calculate random pool
                    var weightedRandom = await WeightedRandom(poolItems);
                    if (weightedRandom.IsError)
                        throw new Exception(weightedRandom.Message);

                    var checkPoolResult = await CheckPoolItemChildPool(weightedRandom.Data);
                    if (checkPoolResult.IsError)
                        throw new Exception(checkPoolResult.Message);

                    foreach (var item in checkPoolResult.Data)
                    {
                        // merge poolItem if exist in result, because we can have multiple same status rewards in paidPool, ex: player gets 2 rewardUncommon
                        await AddPoolItemToResult(resultData, item);
                    }
                }

                // Multipliers, 1 is const for all items below
                if (amountMultiplier != 1)
                {
                    // Same post-merge scaling as in RollEachPoolItem; child pools receive their
                    // rolled amount here as the multiplier.
                    foreach (var item in resultData)
                    {
                        item.Amount *= amountMultiplier;
                    }
                }

                result.Data = resultData;
            }
            catch (Exception e)
            {
                result.IsError = true;
                result.Message = e.Message;
                logger.LogError($"ChooseOnePoolItem: {e.Message}");
            }

            return result;
        }

        /// <summary>
        /// Turns one pool entry into concrete reward amounts: it rolls an amount, then either
        /// expands a child pool or returns the entry itself.
        /// </summary>
        private async Task<OperationResult<List<PoolItemAmountDto>>> CheckPoolItemChildPool(RewardPool poolItem)
        {
            var result = new OperationResult<List<PoolItemAmountDto>>();
            var resultData = new List<PoolItemAmountDto>();

            try
            {
                // calculate amount
                int amount = new Random().Next(poolItem.AmountMin.Value, poolItem.AmountMax.Value + 1);
                var poolRewardTypeResult = CommonEnums.PoolRewardTypeEnumToEnum(poolItem.RewardType);
                if (poolRewardTypeResult.IsError)
                    throw new Exception(poolRewardTypeResult.Message);

                switch (poolRewardTypeResult.Data)
                {
                    // child Pool
                    case PoolRewardTypeEnum.Pool:
                        // The child pool is rolled once, and its amounts are multiplied by the
                        // amount rolled here. An entry rolling 3 of a child pool that gives 2
                        // coins therefore yields 6 coins.
                        var getRewardPoolResult =
                            await GetRandomPoolItemsByPoolName(poolItem.RewardID, iterations: 1, amount);
                        if (getRewardPoolResult.IsError)
                            throw new Exception(getRewardPoolResult.Message);
                        // add to add result
                        foreach (var resultPoolItem in getRewardPoolResult.Data)
                        {
                            await AddPoolItemToResult(resultData, resultPoolItem);
                        }

                        break;
                    // Weapon, VIPSubscription and every other reward type are handled identically,
                    // returning this entry with the rolled amount.
                    case PoolRewardTypeEnum.Weapon:
                        // Gun, becc, rubberBullets ets.
                        await AddPoolItemToResult(resultData, new PoolItemAmountDto
                        {
                            PoolItem = poolItem,
                            Amount = amount
                        });
                        break;
                    case PoolRewardTypeEnum.VIPSubscription:
                        await AddPoolItemToResult(resultData, new PoolItemAmountDto
                        {
                            PoolItem = poolItem,
                            Amount = amount
                        });
                        break;
                    default:
                        // do nothing, goes to the base pool response
                        await AddPoolItemToResult(resultData, new PoolItemAmountDto
                        {
                            PoolItem = poolItem,
                            Amount = amount
                        });
                        break;
                }


                result.Data = resultData;
            }
            catch (Exception e)
            {
                result.IsError = true;
                result.Message = e.Message;
                // Logged as a warning here; the callers log their own error when they rethrow the
                // message.
                logger.LogWarning($"CheckPoolItemChildPool {e.Message}");
            }

            return result;
        }

        /// <summary>
        /// Has no awaits and completes synchronously. The added DTO is stored by reference, so the
        /// later multiplier loops change it in place.
        /// </summary>
        private async Task AddPoolItemToResult(List<PoolItemAmountDto> currentResult, PoolItemAmountDto itemToAdd)
        {
            // Entries are merged only when both ID and RewardID match, so the same reward reached
            // through different entries stays separate.
            var alreadyPoolItemInResult = currentResult
                .Where(x => x.PoolItem.ID == itemToAdd.PoolItem.ID && x.PoolItem.RewardID == itemToAdd.PoolItem.RewardID)
                .FirstOrDefault();
            // does not contain, adding new one
            if (alreadyPoolItemInResult == null)
            {
                currentResult.Add(itemToAdd);
            }
            else
            {
                // increase existing one
                alreadyPoolItemInResult.Amount += itemToAdd.Amount;
            }
        }

        /// <summary>
        /// Picks one entry with probability proportional to its Chance. A null list throws on Count
        /// below and is returned as an error.
        /// </summary>
        private async Task<OperationResult<RewardPool>> WeightedRandom(List<RewardPool> poolItems)
        {
            var result = new OperationResult<RewardPool>();

            try
            {
                if (poolItems?.Count == 0)
                    throw new Exception("Missing pool entities");

                var sumEntityChance = new List<decimal>();

                // Builds running totals of Chance. For chances 48, 48 and 4, the list is 48, 96
                // and 100.
                for (var i = 0; i < poolItems.Count; i++)
                {
                    var valueBeforeIndex = i == 0 ? 0 : sumEntityChance[i - 1];
                    var chance = poolItems[i].Chance;

                    sumEntityChance.Add(chance + valueBeforeIndex);
                }

                // Gives a fraction from 0 to 1. Scaled by the total, it places a point on the
                // running totals; with total 100 and fraction 0.973, the point is 97.3.
                var randomDecimal = new decimal(new Random().NextInt64()) / ((decimal) long.MaxValue - 1);
                var random = sumEntityChance.Last() * randomDecimal;

                RewardPool selectedPrize = null;

                // The first running total at or above the point wins. A point of 97.3 selects the
                // third entry, whose range is 96–100.
                for (var i = 0; i < poolItems.Count; i++)
                    if (sumEntityChance[i] >= random)
                    {
                        selectedPrize = poolItems[i];
                        break;
                    }

                // Only reached if no running total reaches the point, for example when chances sum
                // to a value below the point.
                if (selectedPrize == null)
                {
                    throw new Exception("Cannot calculate random item");
                }

                result.Data = selectedPrize;
            }
            catch (Exception e)
            {
                result.IsError = true;
                result.Message = e.Message;
                logger.LogWarning($"WeightedRandom {e.Message}");
            }

            return result;
        }
    }
}
