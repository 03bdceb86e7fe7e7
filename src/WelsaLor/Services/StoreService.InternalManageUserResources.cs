/*
 * Carries out one store transaction for a player account in a single call, and can call itself
 * again to undo what it has done. It builds a pending AccountTransaction on the incoming
 * StoreServiceDto and collects item burns and rewards from price pools, battle pass tokens and
 * lootbox fragments. It merges and caps those items, then applies them one step at a time: items,
 * VIP subscription, weapon and character data, weapons, characters, skins, mission scores,
 * lootboxes and an optional caller-supplied operation. Each step that succeeds writes its inverse
 * into a second DTO, so a later failure can replay the inverse through a recursive call. The
 * changes are saved once at the end, and the collected InventoryChanges are returned.
 */
using WelsaLor.Data.Entities;
using Common;
using Common.Data;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto;
using Common.Dto.Player;
using Common.Dto.Store;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using VerkoSdk;
using VerkoSdk.ApiModels;
using static VerkoSdk.VerkoClient;

namespace WelsaLor.Services
{
    public partial class StoreService
    {
        /// <summary>
        /// Returns the InventoryChanges as Data on success, or an ErrorCode with MessageParameters
        /// on failure. The order of steps matters: each fatal step after the item burn first
        /// reverts any partial result it reported, then replays itemsDataOnRollback. That DTO holds
        /// only the inverses of the steps that finished earlier.
        /// </summary>
        private async Task<BaseResponse<InventoryChanges>> InternalManageUserResources(StoreServiceDto itemsData)
        {
            PlayerAccount account = await dbContext.PlayerAccounts
                .Where(x => x.AccountId == itemsData.AccountId)
                .FirstOrDefaultAsync();
            // Nothing has been created or recorded yet, so an unknown account ends the call with
            // no transaction bookkeeping at all.
            if (account is null)
                return new BaseResponse<InventoryChanges> { ErrorCode = "SR_AccountNotFound" };

            // The rollback DTO is created before any change is made and starts with none of this
            // call's item deltas. Its deltas are filled in only after a step succeeds. isRollback:
            // true makes the replay skip the purchase statistics, and its description gets a "
            // rollback" suffix so it can be told apart.
            StoreServiceDto itemsDataOnRollback = new StoreServiceDto(
                itemsData.AccountId,
                itemsData.NftId,
                description: itemsData.Description + " rollback",
                transactionType: itemsData.TransactionType,
                platform: itemsData.Platform,
                transactionParams: itemsData.TransactionParams,
                isRollback: true);
            
            // The transaction starts as Pending, and its OId tags every warning logged below. The
            // two timestamps come from two separate UtcNow reads. UtcCreated is later passed to
            // IncreasePlayerPurchaseValues.
            itemsData.Transaction = new AccountTransaction()
            {
                OId = Guid.NewGuid(),
                AccountId = itemsData.AccountId,
                Description = itemsData.Description,
                Status = EnumTransactionStatus.Pending,
                Type = itemsData.TransactionType,

                Param1 = itemsData.TransactionParams?.param1,
                Param2 = itemsData.TransactionParams?.param2,
                Param3 = itemsData.TransactionParams?.param3,
                Param4 = itemsData.TransactionParams?.param4,

                UtcCreated = DateTime.UtcNow,
                UtcChanged = DateTime.UtcNow,

                NftId = itemsData.NftId,
            };

            //item operations
            if (!string.IsNullOrEmpty(itemsData.StoreItemId))
            {
                // A store item is recorded as a single operation named by its id, with amount
                // STORE_ITEM_AMOUNT.
                AddItemOperations(itemsData, EnumOperationType.StoreItemPurchase, itemsData.Description, null, new GameItemNameAmountDto()
                {
                    item_name = itemsData.StoreItemId,
                    amount = STORE_ITEM_AMOUNT
                });
            }

            //receipt operations
            if (itemsData.Receipt != null && !string.IsNullOrEmpty(itemsData.Receipt.Receipt))
            {
                // Only a hash of the receipt text is used as the operation's item name, so the raw
                // receipt is not stored in the operation.
                string hash = GetReceiptHash(itemsData.Receipt.Receipt);
                var receipteOperations = AddItemOperations(itemsData, EnumOperationType.ReceiptPayment, itemsData.Description, null, new GameItemNameAmountDto()
                {
                    item_name = hash,
                    amount = RECEIPT_AMOUNT
                });
                // AddItemOperations returns a sequence, and its first element is kept on the DTO.
                // ReceiptOperation stays null if the sequence is empty.
                itemsData.ReceiptOperation = receipteOperations.FirstOrDefault();
            }

            if (itemsData.RewardPools.Count > 0)
            {
                // Reward pools are applied before price pools. A failure is returned here without
                // calling FailTransaction in this method, and its error code and parameters are
                // copied through unchanged.
                BaseResponse errorRes = await ApplyRewardPool(itemsData);
                if (errorRes.IsError())
                {
                    return new BaseResponse<InventoryChanges>
                    {
                        ErrorCode = errorRes.ErrorCode,
                        MessageParameters = errorRes.MessageParameters
                    };
                }
            }
            // A null ToBurn or ToReward is replaced by a new empty instance, so the later .Items
            // and .Weapons accesses and AddRange calls need no null checks. The same applies to
            // missionParameters.
            BurnRewardDeltas toBurn = itemsData.ToBurn ?? new BurnRewardDeltas();
            BurnRewardDeltas toReward = itemsData.ToReward ?? new BurnRewardDeltas();
            MissionParameters missionParameters = itemsData.MissionParameters ?? new MissionParameters();
            if (itemsData.PricePools.Count > 0)
            {
                foreach (StoreServiceDto.PricePool pool in itemsData.PricePools)
                {
                    // A null list is the only case treated as a missing pool entry. An empty list
                    // passes, adds nothing to burn, but still records a BurnExecute operation.
                    List<GameItemsDto> toBurnItems = await GetItemsToBurn(itemsData.Platform, pool.ExecuteToBurn);
                    if (toBurnItems == null)
                    {
                        FailTransaction(itemsData, EnumOperationType.BurnExecute, itemsData.Description, null, $"PricePool doesn't have this value: {pool.ExecuteToBurn}",
                            new GameItemNameAmountDto()
                            {
                                item_name = pool.ExecuteToBurn,
                                amount = STORE_ITEM_AMOUNT
                            });
                        logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to execute burn {pool.ExecuteToBurn}: zero to burn items returned");
                        // The whole call stops at the first unknown pool. Burn items already
                        // gathered from earlier pools in this loop are never applied.
                        return new BaseResponse<InventoryChanges> { ErrorCode = "SR_Store_PricePoolFailed" };
                    }
                    // The same list is appended BurnIterations times, and the later grouping sums
                    // the copies. For example, a pool returning Gold 10 with BurnIterations 3
                    // becomes three Gold 10 entries, then one Gold 30. Zero or negative iterations
                    // add nothing.
                    for (int i = 0; i < pool.BurnIterations; i++)
                    {
                        toBurn.Items.AddRange(toBurnItems);
                    }

                    AddItemOperations(itemsData, EnumOperationType.BurnExecute, itemsData.Description, null, new GameItemNameAmountDto()
                    {
                        item_name = pool.ExecuteToBurn,
                        amount = STORE_ITEM_AMOUNT
                    });
                }
            }

            // ItemsDelta starts empty so every later step can AddRange or Add without a null
            // check.
            InventoryChanges result = new InventoryChanges()
            {
                ItemsDelta = new List<ItemAmount>()
            };
            if (itemsData.BattlePassData.BattlePassTokens.Count > 0)
            {
                // The burn deltas, the result and the mission parameters are all passed in, so the
                // battle pass step works on the same objects the later steps use.
                BaseResponse<List<BattlePassChanges>> battlePassRes = await UpdateBattlePassReward(itemsData.AccountId, itemsData.BattlePassData, toBurn, result, missionParameters);

                if (battlePassRes.IsError())
                {
                    // The operation is logged as BurnExecute with the battle pass tokens as its
                    // items. No item has been burned or rewarded yet, so no rollback replay is
                    // needed.
                    FailTransaction(itemsData, EnumOperationType.BurnExecute, itemsData.Description, null,
                        battlePassRes.GetErrorMessage(),
                        itemsData.BattlePassData.BattlePassTokens.ToArray());
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to reward Battle Pass. Internal message: {battlePassRes.GetErrorMessage()}");
                    return new BaseResponse<InventoryChanges>
                    {
                        ErrorCode = battlePassRes.ErrorCode,
                        MessageParameters = battlePassRes.MessageParameters
                    };
                }
                AddItemOperations(itemsData, EnumOperationType.BurnExecute, itemsData.Description, null,
                    itemsData.BattlePassData.BattlePassTokens.ToArray());
                // The list is created only when a battle pass step actually ran, so
                // BattlePassChanges stays null otherwise.
                result.BattlePassChanges ??= new List<BattlePassChanges>();
                result.BattlePassChanges.AddRange(battlePassRes.Data);
            }

            // The returned value is not checked, so this step cannot end the call. It receives
            // toBurn and toReward together with the result.
            await UpdateLootboxFragmentReward(itemsData, toBurn, toReward, result);

            if (toBurn.Items.Count > 0)
            {
                // The burn list is merged by item name. Entries with an amount of zero or less are
                // dropped first. Each group then gets the summed amount and the highest Chance.
                // For example, Gem 5, Gem 3 and Key 0 become a single Gem 8.
                toBurn.Items = toBurn.Items
                    .Where(x => x.amount > 0)
                    .GroupBy(
                    x => x.item_name
                    , (string item_name, IEnumerable<GameItemsDto> group) =>
                        new GameItemsDto
                        {
                            item_name = item_name,
                            amount = group.Sum(y => y.amount),
                            Chance = group.Max(y => y.Chance)
                        }
                    ).ToList();
            }

            if (toReward.Items.Count > 0)
            {
                // The reward list is merged with the same rules, so the guest Crown check below
                // sees one summed Crown entry.
                toReward.Items = toReward.Items
                    .Where(x => x.amount > 0)
                    .GroupBy(
                    x => x.item_name
                    , (string item_name, IEnumerable<GameItemsDto> group) =>
                        new GameItemsDto
                        {
                            item_name = item_name,
                            amount = group.Sum(y => y.amount),
                            Chance = group.Max(y => y.Chance)
                        }
                    ).ToList();
                if (account.IsGuest)
                {
                    // This cap applies only to guest accounts, and only when at least one reward
                    // is named Crown.
                    if (toReward.Items.Any(x => x.item_name == "Crown"))
                    {
                        decimal rewardedCrowns = await GetGuestEarnedCrowns(account.AccountId);
                        Dictionary<string, decimal> consts = await gameDataService.GetConstants();
                        decimal crownsToReward = toReward.Items.Where(x => x.item_name == "Crown").Sum(x => x.amount);
                        // If the total would go over the limit, every Crown reward is removed; it
                        // is not trimmed to fit. For example, 90 crowns already earned plus 20
                        // now, against a limit of 100, gives 110 > 100, so the player gets no
                        // crowns from this transaction. The key must exist in the constants
                        // dictionary, or the indexer throws.
                        if (rewardedCrowns + crownsToReward > consts["guest_crownEarnLimit"])
                        {
                            toReward.Items = toReward.Items.Where(x => x.item_name != "Crown").ToList();
                        }
                    }
                }
            }
            // Multipliers run after the merge and after the guest cap, so the cap is tested on
            // amounts before any multiplier is applied.
            ApplyItemMultipliers(itemsData, toBurn, toReward);

            if (toBurn.Items.Count > 0)
            {
                // Burning runs before rewarding. If the burn fails, nothing from the item reward
                // step has been granted yet.
                BaseResponse<List<GameItemsDto>> burnResult = await BurnItems(itemsData.AccountId, itemsData.Description, toBurn.Items);
                if (burnResult.IsError())
                {
                    // BurnItems reports in Data the items it had already burned, and those are
                    // handed back directly. No recursive rollback is run here, because no step
                    // after the item stage has run yet.
                    if (burnResult.Data.Count > 0) await RewardItems(itemsData.AccountId, itemsData.Description, burnResult.Data); //try to rollback state
                    FailTransaction(itemsData, EnumOperationType.ItemPayment, itemsData.Description, null,
                        burnResult.GetErrorMessage(),
                        toBurn.Items.ToArray());
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to burn items. Internal message: {burnResult.GetErrorMessage()}");
                    return new BaseResponse<InventoryChanges> { ErrorCode = burnResult.ErrorCode, MessageParameters = burnResult.MessageParameters };
                }
                AddItemOperations(itemsData, EnumOperationType.ItemPayment, itemsData.Description, null,
                    toBurn.Items.ToArray());
                // Burned items appear in ItemsDelta with negative quantities. For example, Gem 8
                // becomes Quantity -8.
                result.ItemsDelta.AddRange(toBurn.Items.Select(x => new ItemAmount
                {
                    ItemId = x.item_name,
                    Quantity = -x.amount,
                    Chance = x.Chance,
                }));
                // The rollback DTO gets the same list instance, so a later failure rewards back
                // exactly what was burned here.
                itemsDataOnRollback.ToReward.Items = toBurn.Items;
                // Each burned item whose name is in USEITEM_MISSION_MAPPING adds its amount, after
                // the int cast, to that mission's score.
                toBurn.Items.ForEach(x =>
                {
                    if (EconomyConstants.USEITEM_MISSION_MAPPING.TryGetValue(x.item_name, out string missionId))
                    {
                        missionParameters.AddScore(missionId, (int)x.amount);
                    }
                });
            }

            if (toReward.Items.Count > 0)
            {
                BaseResponse<List<GameItemsDto>> rewardResult = await RewardItems(itemsData.AccountId, itemsData.Description, toReward.Items);
                if (rewardResult.IsError())
                {
                    // Rewards that were already granted are burned again first. The recursive call
                    // below then rewards back the items this call burned.
                    if (rewardResult.Data.Count > 0) await BurnItems(itemsData.AccountId, itemsData.Description, rewardResult.Data); //try to rollback state
                    FailTransaction(itemsData, EnumOperationType.ItemReward, itemsData.Description, null,
                        rewardResult.GetErrorMessage(),
                        toReward.Items.ToArray());
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to reward items. Internal message: {rewardResult.GetErrorMessage()}");
                    // The result of the rollback call is ignored, and the original reward error is
                    // what gets returned.
                    await InternalManageUserResources(itemsDataOnRollback);
                    return new BaseResponse<InventoryChanges> { ErrorCode = rewardResult.ErrorCode, MessageParameters = rewardResult.MessageParameters };
                }
                AddItemOperations(itemsData, EnumOperationType.ItemReward, itemsData.Description, null,
                    toReward.Items.ToArray());
                result.ItemsDelta.AddRange(toReward.Items.Select(x => new ItemAmount
                {
                    ItemId = x.item_name,
                    Quantity = x.amount,
                    Chance = x.Chance,
                }).ToList());
                // After a later failure, the replay burns the rewarded items and rewards the
                // burned ones, which reverses the item stage.
                itemsDataOnRollback.ToBurn.Items = toReward.Items;
                toReward.Items.ForEach(x => {
                    // EARNITEM_MISSION_MAPPING turns earned items into mission scores, just as the
                    // use mapping does for burned items.
                    if (EconomyConstants.EARNITEM_MISSION_MAPPING.TryGetValue(x.item_name, out string missionId))
                    {
                        missionParameters.AddScore(missionId, (int)x.amount);
                    }
                });
            }

            if (itemsData.AddVipSubscription)
            {
                // A failed subscription is ignored. The transaction goes on, and no VIP step is
                // added to the rollback DTO.
                BaseResponse<PlayerAccount> subscrybeCheck = await AddVIPSubscription(itemsData.AccountId);
                if (!subscrybeCheck.IsError())
                {
                    result.NewVIPSubscriptionEndDate = subscrybeCheck.Data.VIPSubscriptionEndDate;
                    // The golden name color is reported as a one-unit item delta whenever the
                    // subscription call succeeds.
                    result.ItemsDelta.Add(new ItemAmount()
                    {
                        ItemId = "PlayerProfile_NameColor_Golden",
                        Quantity = 1
                    });
                    // Only the loadout marked IsSelected is changed. If there is none, the
                    // subscription still counts, but no loadout is returned.
                    AccountLoadout curLoadout = await dbContext.AccountLoadouts.FirstOrDefaultAsync(x => x.AccountId == itemsData.AccountId && x.IsSelected);
                    if (curLoadout is not null)
                    {
                        AccountLoadoutRequest request = curLoadout.GetAccountLoadoutRequest();
                        request.NameColorId = "PlayerProfile_NameColor_Golden";
                        // The loadout is changed by rebuilding its request with the golden color
                        // swapped in. A failure here is silent, and result.Loadout then stays
                        // unset.
                        SetAccountLoadoutResponse changeLoadout = await SetAccountLoadOut(itemsData.AccountId, request);
                        if (!changeLoadout.IsError())
                        {
                            result.Loadout = changeLoadout.Loadout;
                        }
                    }
                }
            }

            if (itemsData.WeaponDataChanges.Count > 0)
            {
                BaseResponse<List<ChangeWeaponDataDto>> changeWeapons = await WeaponsChangeDatas(itemsData.AccountId, itemsData.WeaponDataChanges);
                if (changeWeapons.IsError())
                {
                    // Partial weapon changes are first reverted using their own rollback forms.
                    // The recursive call then undoes the item stage and any earlier steps.
                    if (changeWeapons.Data.Count > 0) await WeaponsChangeDatas(itemsData.AccountId, changeWeapons.Data.Select(x => x.ToRollbackChangeWeaponDataDto()).ToList()); //try to rollback state
                    FailTransaction(itemsData, EnumOperationType.ChangeWeapon, itemsData.Description, JsonConvert.SerializeObject(changeWeapons.Data),
                        changeWeapons.GetErrorMessage(),
                        changeWeapons.Data.Select(x => x.ToGameItemNameAmountDto()).ToArray());
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to change weapons data. Internal message: {changeWeapons.ErrorCode}");
                    await InternalManageUserResources(itemsDataOnRollback);
                    return new BaseResponse<InventoryChanges> { ErrorCode = changeWeapons.ErrorCode, MessageParameters = changeWeapons.MessageParameters };
                }
                // The successful changes are serialized into the operation record, and are also
                // shown as item-name and amount pairs.
                AddItemOperations(itemsData, EnumOperationType.ChangeWeapon, itemsData.Description, JsonConvert.SerializeObject(changeWeapons.Data),
                    changeWeapons.Data.Select(x => x.ToGameItemNameAmountDto()).ToArray());
                result.WeaponChanges = changeWeapons.Data.Select(x => x.ToWeaponChanges()).ToList();
                // The rollback DTO's weapon changes are replaced with the inverse of what was
                // applied, so a later failure reverts them.
                itemsDataOnRollback.WeaponDataChanges = changeWeapons.Data.Select(x => x.ToRollbackChangeWeaponDataDto()).ToList();
            }

            if (itemsData.CharacterDataChanges.Count > 0)
            {
                // The transaction type is passed through to UpdateCharactersToken, and it is
                // passed again on the partial revert.
                BaseResponse<List<ChangeCharacterDataDto>> changeCharacters = await UpdateCharactersToken(itemsData.AccountId, itemsData.CharacterDataChanges, itemsData.TransactionType);
                if (changeCharacters.IsError())
                {
                    if (changeCharacters.Data.Count > 0) await UpdateCharactersToken(itemsData.AccountId, changeCharacters.Data.Select(x => x.ToRollbackChangeCharacterDataDto()).ToList(), itemsData.TransactionType); //try to rollback state
                    FailTransaction(itemsData, EnumOperationType.ChangeCharacter, itemsData.Description, JsonConvert.SerializeObject(changeCharacters.Data),
                        changeCharacters.GetErrorMessage(),
                        changeCharacters.Data.Select(x => x.ToGameItemNameAmountDto()).ToArray());
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to change characters data. Internal message: {changeCharacters.ErrorCode}");
                    await InternalManageUserResources(itemsDataOnRollback);
                    return new BaseResponse<InventoryChanges> { ErrorCode = changeCharacters.ErrorCode, MessageParameters = changeCharacters.MessageParameters };
                }
                AddItemOperations(itemsData, EnumOperationType.ChangeCharacter, itemsData.Description, JsonConvert.SerializeObject(changeCharacters.Data),
                    changeCharacters.Data.Select(x => x.ToGameItemNameAmountDto()).ToArray());
                result.CharacterChanges = changeCharacters.Data.Select(x => x.ToCharacterChanges()).ToList();
                // The inverse character changes are stored for replay if a weapon, atomic or other
                // later step fails.
                itemsDataOnRollback.CharacterDataChanges = changeCharacters.Data.Select(x => x.ToRollbackChangeCharacterDataDto()).ToList();
            }

            if (toBurn.Weapons.Count > 0)
            {
                // Each weapon entry can expand into several dismantle DTOs through SelectMany.
                BaseResponse<List<AccountWeapon>> burnedWeapons = await DismantleWeapons(itemsData.AccountId, toBurn.Weapons.SelectMany(x => x.GetRewardDismantleWeaponDtos()).ToList());
                if (burnedWeapons.IsError())
                {
                    // Weapons already dismantled are rewarded back, rebuilt from the AccountWeapon
                    // records returned in Data.
                    if (burnedWeapons.Data.Count > 0) await RewardWeapons(itemsData.AccountId, burnedWeapons.Data.Select(x => new RewardDismantleWeaponDto(x)).ToList()); //try to rollback state
                    FailTransaction(itemsData, EnumOperationType.BurnWeapon, itemsData.Description, null,
                        burnedWeapons.GetErrorMessage(), burnedWeapons.Data.Select(GameWeaponDto.GetGameWeaponDto).ToArray());
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to burn weapons. Internal message: {burnedWeapons.ErrorCode}");
                    await InternalManageUserResources(itemsDataOnRollback);
                    return new BaseResponse<InventoryChanges> { ErrorCode = burnedWeapons.ErrorCode, MessageParameters = burnedWeapons.MessageParameters };
                }
                AddItemOperations(itemsData, EnumOperationType.BurnWeapon, itemsData.Description, null,
                    burnedWeapons.Data.Select(x => GameWeaponDto.GetGameWeaponDto(x)).ToArray());
                result.DismantledWeapon = burnedWeapons.Data.Select(x => x.ToDismantledWeapon()).ToList();
                // The original GameWeapon descriptions, not the dismantled records, are what the
                // replay rewards back.
                itemsDataOnRollback.ToReward.Weapons = toBurn.Weapons;
            }
            if (toReward.Weapons.Count > 0)
            {
                BaseResponse<List<AccountWeapon>> rewardedWeapons = await RewardWeapons(itemsData.AccountId, toReward.Weapons.SelectMany(x => x.GetRewardDismantleWeaponDtos()).ToList());
                if (rewardedWeapons.IsError())
                {
                    // Newly created weapons are dismantled again before the full replay runs.
                    if (rewardedWeapons.Data.Count > 0) await DismantleWeapons(itemsData.AccountId, rewardedWeapons.Data.Select(x => new RewardDismantleWeaponDto(x)).ToList()); //try to rollback state
                    FailTransaction(itemsData, EnumOperationType.RewardWeapon, itemsData.Description, null,
                        rewardedWeapons.GetErrorMessage(), rewardedWeapons.Data.Select(GameWeaponDto.GetGameWeaponDto).ToArray());
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to reward weapons. Internal message: {rewardedWeapons.ErrorCode}");
                    await InternalManageUserResources(itemsDataOnRollback);
                    return new BaseResponse<InventoryChanges> { ErrorCode = rewardedWeapons.ErrorCode, MessageParameters = rewardedWeapons.MessageParameters };
                }
                // NewWeapons is filled first so the same cloud data can be serialized into the
                // RewardWeapon operation.
                result.NewWeapons = rewardedWeapons.Data.Select(x => x.ToWeaponCloudData()).ToList();
                AddItemOperations(itemsData, EnumOperationType.RewardWeapon, itemsData.Description, JsonConvert.SerializeObject(result.NewWeapons),
                    rewardedWeapons.Data.Select(x => GameWeaponDto.GetGameWeaponDto(x)).ToArray());
                itemsDataOnRollback.ToBurn.Weapons = toReward.Weapons;

                foreach (AccountWeapon weapon in rewardedWeapons.Data)
                {
                    // Only star levels 2, 3 and 4 add to a forge mission score. A missing weapon
                    // definition gives null, and no score is added for it or for any other level.
                    int? stars = (await gameDataService.GetWeaponData(weapon.GameDataId))?.StarLevel;
                    switch (stars)
                    {
                        case 2:
                            missionParameters.AddScore("meta_weapon_forge_2stars", 1);
                            break;
                        case 3:
                            missionParameters.AddScore("meta_weapon_forge_3stars", 1);
                            break;
                        case 4:
                            missionParameters.AddScore("meta_weapon_forge_4stars", 1);
                            break;
                    }
                }
            }

            if (toReward.Characters.Count > 0)
            {
                List<NFTCharacterData> charDatas = new List<NFTCharacterData>();
                foreach (GameCharacterDto dto in toReward.Characters)
                {
                    // Each character is unlocked separately. A failure is logged and that
                    // character is skipped, while the others are still granted and the call
                    // carries on.
                    BaseResponse<NFTCharacterData> env = await characterService.UnlockFreeCharacter(itemsData.AccountId, dto.item_name);
                    if (env.IsError())
                        logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to reward free character. Internal message: {env.GetErrorMessage()}");
                    else
                        charDatas.Add(env.Data);
                }
                // Only successfully unlocked characters are recorded, each with amount 1 under its
                // Id.
                AddItemOperations(itemsData, EnumOperationType.RewardCharacter, itemsData.Description, null,
                    charDatas.Select(x => new GameItemNameAmountDto()
                    {
                        item_name = x.Id,
                        amount = 1           
                    }).ToArray());
                result.NewCharacters ??= new List<NFTCharacterData>();
                result.NewCharacters.AddRange(charDatas);
            }

            if (toReward.CharacterSkins.Count > 0)
            {
                List<AccountCharacterSkinCloudData> charDatas = new List<AccountCharacterSkinCloudData>();
                foreach (GameCharacterSkinDto dto in toReward.CharacterSkins)
                {
                    // Skins follow the same per-item rule as characters: failures are logged and
                    // skipped, and the step is never fatal.
                    BaseResponse<AccountCharacterSkinCloudData> env = await characterService.AddCharacterSkin(itemsData.AccountId, dto.item_name, dto.SkinId);
                    if (env.IsError())
                        logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to reward character skin. Internal message: {env.GetErrorMessage()}");
                    else
                        charDatas.Add(env.Data);
                }
                // The operation uses the skin's CharacterId as its item name, so several skins for
                // one character produce entries with the same name.
                AddItemOperations(itemsData, EnumOperationType.RewardCharacterSkin, itemsData.Description, null,
                    charDatas.Select(x => new GameItemNameAmountDto()
                    {
                        item_name = x.CharacterId,
                        amount = 1
                    }).ToArray());
                result.NewCharacterSkins ??= new List<AccountCharacterSkinCloudData>();
                result.NewCharacterSkins.AddRange(charDatas);
            }

            // Scores come from the battle pass step, the item mission mappings and weapon forging.
            // They are sent in one call only when at least one score was added.
            if (missionParameters.MissionScores.Count > 0)
            {
                InventoryChanges missionRes = await missionService.AddMissionScore(itemsData.AccountId, missionParameters);
                // The mission service's own InventoryChanges are merged into the result through
                // its Add method.
                result.Add(missionRes);
            }

            if (itemsData.AddEarnedLootboxCount > 0)
            {
                // Each lootbox is added by its own call. A failed call is skipped silently, so
                // fewer lootboxes than requested can be granted.
                for(int i = 0; i < itemsData.AddEarnedLootboxCount; i++)
                {
                    OperationResult<EarnedLootbox> addLootboxRes = await AddEarnedLootbox(itemsData.AccountId);
                    if (!addLootboxRes.IsError)
                    {
                        result.Add(addLootboxRes.Data.CreateCloudData());
                    }
                }
            }

            #region AtomicOperation
            if (itemsData.AtomicOperation is not null)
            {
                // The caller's delegate runs after every resource step, so if it fails, everything
                // registered in the rollback DTO can still be undone.
                BaseResponse operationExecRes = await itemsData.AtomicOperation();

                if (operationExecRes.IsError())
                {
                    FailTransaction(itemsData, EnumOperationType.AtomicOperation, itemsData.Description, null,
                        operationExecRes.GetErrorMessage());
                    logger.LogWarning($"{itemsData.Description}, tx:{itemsData.Transaction.OId} error for {itemsData.AccountId} while trying to call operation atomically. Internal message: {operationExecRes.ErrorCode}");
                    // This replay undoes the item stage, weapon and character data changes and
                    // weapon grants. It does not touch VIP, characters, skins, mission scores or
                    // lootboxes.
                    await InternalManageUserResources(itemsDataOnRollback);
                    return new BaseResponse<InventoryChanges>
                    {
                        ErrorCode = operationExecRes.ErrorCode,
                        MessageParameters = operationExecRes.MessageParameters
                    };
                }
            }
            #endregion

            // Rollback replays skip this, so purchase statistics are counted only once. They are
            // fed the merged, multiplied burn and reward lists.
            if (!itemsData.IsRollback)
            {
                IncreasePlayerPurchaseValues(itemsData.AccountId, itemsData.TransactionType, itemsData.Transaction.UtcCreated, itemsData.StoreItemId, toBurn.Items, toReward.Items);
            }

            // This save is reached only after every fatal check has passed. An early return in
            // this call never reaches it.
            await dbContext.SaveChangesAsync();
            // The transaction is marked successful only after the save has finished.
            SuccessTransaction(itemsData);
            return new BaseResponse<InventoryChanges>()
            {
                Data = result
            };
        }
    }
}
