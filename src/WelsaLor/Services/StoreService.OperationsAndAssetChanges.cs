/*
 * Records store operations on a transaction DTO and applies account asset changes to characters
 * and weapons. AddItemOperations, FailTransaction and SuccessTransaction only mutate the DTO and
 * its Transaction in memory: operations are appended to dto.Operations and share dto.Transaction,
 * and nothing is saved there. GetItemsToBurn turns a price pool into a list of items to remove,
 * converting crypto prices to "Crown" amounts. UpdateCharactersToken, WeaponsChangeDatas and
 * RewardWeapons handle their inputs in order and stop at the first failing one with an error code.
 * Items handled before that failure stay in result.Data and are saved in a single SaveChanges
 * call, and exceptions come back as an error response instead of being thrown.
 */
using System.Collections;
using System.Data;
using System.Numerics;
using System.Web;
using WelsaLor.Data;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Dto;
using static Common.Dto.GameData.Characters;
using Talent = VerkoSdk.ApiModels.Talent;
using Common.Dto.Store;
using CsvHelper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RedLockNet;
using VerkoSdk;
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.GameEconomy;

namespace WelsaLor.Services;

public partial class StoreService
{
    /// <summary>
    /// Builds one Success operation per item, all tied to dto.Transaction and carrying the same
    /// description and resultData, each with a new OId. With no items nothing is appended and an
    /// empty list is returned.
    /// </summary>
    public IEnumerable<Operation> AddItemOperations(StoreServiceDto dto, EnumOperationType opType, string description, string resultData, params GameItemNameAmountDto[] items)
    {
        // ToList makes the objects appended to dto.Operations the same instances that are
        // returned. A deferred query would build new Operation objects each time it was
        // enumerated.
        var operations = items.Select(item => new Operation
        {
            Transaction = dto.Transaction,
            Decription  = description,
            OId         = Guid.NewGuid(),
            UtcChanged  = DateTime.UtcNow,
            UtcCreated  = DateTime.UtcNow,
            Item        = item.item_name,
            Value       = item.amount,
            Status      = EnumOperationStatus.Success,
            Type        = opType,
            Result      = resultData
        }).ToList();
        dto.Operations.AddRange(operations);
        return operations;
    }
    
    /// <summary>
    /// Marks the whole transaction failed, then records the failing items as Failed operations.
    /// Operations recorded earlier are relabelled SuccessInFailedTransaction, so the history shows
    /// which steps had succeeded before the failure.
    /// </summary>
    public IEnumerable<Operation> FailTransaction(StoreServiceDto dto, EnumOperationType opType, string description, string resultData, string resultMessage, params GameItemNameAmountDto[] items)
    {
        // This relabelling must run before the AddRange below, otherwise the new Failed operations
        // would be overwritten too.
        foreach (var operation in dto.Operations)
        {
            operation.Status = EnumOperationStatus.SuccessInFailedTransaction;
        }
        
        dto.Transaction.UtcChanged  = DateTime.UtcNow;
        dto.Transaction.Status      = EnumTransactionStatus.Failed;
        dto.Transaction.Message     = resultMessage;
        
        // The transaction is already marked failed at this point, so a call with no items still
        // fails it and returns an empty sequence.
        if(items == null || items.Length == 0)
            return Enumerable.Empty<Operation>();

        var operations = items.Select(item => new Operation
        {
            Transaction = dto.Transaction,
            Decription  = description,
            OId         = Guid.NewGuid(),
            UtcChanged  = DateTime.UtcNow,
            UtcCreated  = DateTime.UtcNow,
            Item        = item.item_name,
            Value       = item.amount,
            Status      = EnumOperationStatus.Failed,
            Type        = opType,
            Result      = resultData
        }).ToList();
        
        dto.Operations.AddRange(operations);
        return operations;
    }
    
    /// <summary>
    /// Only the transaction's status and timestamp change; its operations keep whatever status they
    /// already have.
    /// </summary>
    public void SuccessTransaction(StoreServiceDto dto)
    {
        dto.Transaction.UtcChanged  = DateTime.UtcNow;
        dto.Transaction.Status      = EnumTransactionStatus.Success;
    }

    
    /// <summary>
    /// Returns null, not an empty list, when the pool has no matching prices, so callers must check
    /// for null. Price types are compared case-insensitively with the enum names, and prices of any
    /// other type are ignored.
    /// </summary>
    public async Task<List<GameItemsDto>> GetItemsToBurn(EnumPlatform enumPlatform, string pricePoolId)
    {
        var prices = await gameDataService.GetMatchingPrices(pricePoolId, enumPlatform);
        if (prices == null || !prices.Any())
        {
            return null;
        }
        
        // Item prices pass through unchanged, with the price's ItemID used as the item name.
        var toBurn = prices
            .Where(x => x.PriceType.ToLower() == PriceType.item.ToString().ToLower())
            .Select(x => new GameItemsDto
            {
                item_name = x.ItemID,
                amount    = x.Amount
            })
            .ToList();
        
        //Convert from USD or whatever currency we use
        var cryptoPrices = prices
            .Where(x => x.PriceType.ToLower() == PriceType.crypto.ToString().ToLower())
            .Select(async x => new GameItemsDto
            {
                item_name = "Crown",
                amount    = await currEx.ToCrowns(x.ItemID, x.Amount)
            })
            .ToList();
        // The async Select starts every currency conversion at once, and WhenAll waits for all of
        // them. If any conversion throws, the exception propagates from here. Each crypto price
        // becomes its own "Crown" entry after the item entries, so two crypto prices give two
        // Crown entries rather than one summed entry.
        await Task.WhenAll(cryptoPrices);
        foreach (var task in cryptoPrices)
        {
            toBurn.Add(task.Result);
        }

        return toBurn;
    }
    
    
    
    
    /// <summary>
    /// Applies level, token and talent changes to each character in order, first updating the NFT's
    /// dynamic data remotely and then the local row.
    /// </summary>
    public async Task<BaseResponse<List<ChangeCharacterDataDto>>> UpdateCharactersToken(string accountId, List<ChangeCharacterDataDto> changeCharacters, EnumTransactionType transactionType)
    {
        var result = new BaseResponse<List<ChangeCharacterDataDto>>() { Data = new() };
        
        try
        {
            HashSet<EnumNftOwnershipStatus> allowedStatuses = new () { EnumNftOwnershipStatus.Owner, EnumNftOwnershipStatus.Borrower, EnumNftOwnershipStatus.Lender };
            
            // Manual admin transaction types also accept characters the account is not affiliated
            // with, and they load the character from the NFT id instead of through the account.
            if ( transactionType == EnumTransactionType.ManualChangeNftDynamicData || transactionType == EnumTransactionType.ManualCPUserManagement)
            {
                allowedStatuses.Add(EnumNftOwnershipStatus.NotAffiliated);
            }

            // The level table is loaded once and used for every character in the list.
            var characterLevelStats = await gameDataService.GetCharacterLevelStats();

            foreach (var changeCharacter in changeCharacters)
            {
                Character character = null;
                
                if(transactionType == EnumTransactionType.ManualChangeNftDynamicData || transactionType == EnumTransactionType.ManualCPUserManagement)
                {
                    character = await characterService.GetOrCreateFromNft(changeCharacter.Id);
                } 
                else
                {
                    var newAccountCharacter = await characterService.CreateIfNotExists(accountId, changeCharacter.Id, allowedStatuses);
                    if (newAccountCharacter.IsError())
                    {
                        var errMessage = $"accountId: {accountId}, characterId: {changeCharacter.Id}";
                        logger.LogWarning($"UpdateCharacterToken. No account character found. {errMessage}");

                        result.ErrorCode         = "SR_GetCharacterForUserFailed";
                        result.MessageParameters = new[] { errMessage };
                        // The break skips this character and all later ones. Characters already
                        // processed stay in result.Data and are still saved below, with ErrorCode
                        // set.
                        break;
                    }

                    character = newAccountCharacter.Data.Character;
                }

                if (character.IsNft)
                {
                    // Current and target rows are looked up by the rarity class's levels id. For
                    // example, level 3 with LevelChange 2 reads the rows for levels 3 and 5. With
                    // LevelChange 0 both rows are the same, so every stat delta is zero.
                    var localLevelStat = characterLevelStats.Where(x => x.ID == LevelsStat.GetCharacterLevelsId(character.RarityClass) && x.Level == character.Level).FirstOrDefault();
                    var newLevelStat = characterLevelStats.Where(x => x.ID == LevelsStat.GetCharacterLevelsId(character.RarityClass) && x.Level == (character.Level + changeCharacter.LevelChange)).FirstOrDefault();

                    if (localLevelStat == null || newLevelStat == null)
                    {
                        var errMessage = $"accountId: {accountId}, characterId: {changeCharacter.Id}";
                        logger.LogWarning($"UpdateCharacterToken. No character level stat was found for level {(characterLevelStats == null ? character.Level : character.Level + changeCharacter.LevelChange)}. {errMessage}");

                        result.ErrorCode         = "SR_DataOrServiceError";
                        result.MessageParameters = new[] { errMessage };
                        break;
                    }

                    // The NFT receives deltas, not absolute values. For example, health 120 at
                    // level 3 and 150 at level 5 sends health 30. Both talent point fields get the
                    // same delta. This call happens before any local change, so a remote failure
                    // leaves the local character untouched.
                    var nftResult = await verkoClient.UpdateNftDynamicDataStats(character.UniqueId, new NftDynamicData
                    {
                        level                    = changeCharacter.LevelChange,
                        character_tokens         = changeCharacter.TokenChange,
                        earn_rate                = newLevelStat.CrownEarnRate - localLevelStat.CrownEarnRate,
                        health                   = newLevelStat.Health - localLevelStat.Health,
                        shield                   = newLevelStat.Shield - localLevelStat.Shield,
                        talent_points_available  = newLevelStat.TalentPoints - localLevelStat.TalentPoints,
                        talent_points_total      = newLevelStat.TalentPoints - localLevelStat.TalentPoints,
                        talents                  = changeCharacter.Talents
                    });

                    if (!nftResult.IsOk)
                    {
                        var errMessage = $"accountId: {accountId}, characterId: {changeCharacter.Id}";
                        logger.LogError("UpdateCharacterToken nft error, character: " + character.UniqueId + ", error:"+nftResult.Message);
                        result.ErrorCode         = "SR_UpdateNFTDynamicDataFailed";
                        result.MessageParameters = new[] { errMessage };
                        break;
                    }
                }

                // Level and token changes are added without a floor, while the talent counters are
                // clamped at zero.
                character.Level          += changeCharacter.LevelChange;
                character.CharacterToken += changeCharacter.TokenChange;
                character.TalentLearnCount  = Math.Max(0, character.TalentLearnCount + changeCharacter.TalentLearn1Change);
                character.TalentLearnCount2 = Math.Max(0, character.TalentLearnCount2 + changeCharacter.TalentLearn2Change);
                character.TalentLearnCount3 = Math.Max(0, character.TalentLearnCount3 + changeCharacter.TalentLearn3Change);
                // TalentPoints moves by the sum of the three learn changes, floored at zero. For
                // example, 1 point with changes +2, -1 and -3 gives 1 - 2 = -1, which becomes 0.
                character.TalentPoints      = Math.Max(0, character.TalentPoints + changeCharacter.TalentLearn1Change + changeCharacter.TalentLearn2Change + changeCharacter.TalentLearn3Change);


                // A null talent list is treated as empty. Each talent is looked up by name for
                // this character, created at level 0 if absent, and then raised by its value.
                foreach (var talent in (changeCharacter.Talents ?? new List<Talent>()))
                {
                    var newTalent = await dbContext.CharacterTalents.Where(x => x.TalentId == talent.name && x.CharacterId == character.Id).FirstOrDefaultAsync();
                    if (newTalent == null)
                    {
                        newTalent = new CharacterTalent()
                        {
                            CharacterId = character.Id,
                            Character   = character,
                            TalentId    = talent.name,
                            Level       = 0
                        };

                        dbContext.CharacterTalents.Add(newTalent);
                    }

                    newTalent.ChangeDate = DateTime.UtcNow;
                    newTalent.Level  += talent.value;
                }

                result.Data.Add(changeCharacter);
            }

            // A single save commits every character that succeeded. When the first character
            // already fails, nothing is saved.
            if (result.Data.Count > 0)
            {
                await dbContext.SaveChangesAsync();
            }

            return result;
        }
        catch (Exception ex)
        {
            // An exception thrown before the save leaves this call's changes unsaved; the
            // exception message is returned as the only parameter.
            logger.LogError($"UpdateCharactersToken exception: {ex}");
            
            result.ErrorCode         = "SR_DataOrServiceError";
            result.MessageParameters = new[] { ex.Message };
            return result;
        }
    }

    /// <summary>
    /// Applies wear, XP and level deltas to account weapons in usable statuses. On return, each
    /// entry's deltas are rewritten to the amounts actually applied.
    /// </summary>
    public async Task<BaseResponse<List<ChangeWeaponDataDto>>> WeaponsChangeDatas(string accountId, List<ChangeWeaponDataDto> changeWeaponDatas)
    {
        var result = new BaseResponse<List<ChangeWeaponDataDto>>() { Data = new() };

        try
        {
            var weaponIds = changeWeaponDatas.Select(x => x.Id);
            
            var weapons = dbContext.AccountWeapons
                .Where(x => weaponIds.Contains(x.Id) && x.AccountId == accountId && WeaponService.weaponOkStatuses.Contains(x.Status))
                .ToList();

            // The whole request is rejected if any requested id is missing, belongs to another
            // account or has a non-usable status. A duplicated id also fails here, because Count()
            // counts it twice while the query returns that weapon once.
            if (weapons.Count != weaponIds.Count())
            {
                result.ErrorCode         = GetErrorCodeForWeaponManagement(weaponIds, weapons, accountId);
                // The message parameters list the requested ids that were not found.
                result.MessageParameters = changeWeaponDatas.Where(x => weapons.Any(y => y.Id == x.Id) == false).Select(x => x.Id.ToString()).ToArray();
                return result;
            }
            
            var changeWeaponDatasDic = changeWeaponDatas.ToDictionary(x => x.Id);

            // The highest XPNeeded in the level table is the XP cap. An empty level table makes
            // Max throw, which ends in SR_DataOrServiceError.
            var maxXpNeededForWeaponLevel = (await gameDataService.GetWeaponLevels()).Max(x => x.XPNeeded);
            
            foreach (var weapon in weapons)
            {
                if (!changeWeaponDatasDic.TryGetValue(weapon.Id, out var changeWeaponData))
                {
                    logger.LogError($"WeaponsChangeDatas failed to find weapon {weapon.Id} in changeWeaponDatasDic while trying to change it's data for {accountId}");

                    result.ErrorCode          = "SR_Store_WeaponDataFetchFailed";
                    result.MessageParameters  = new[] { weapon.Id.ToString() };
                    break;
                }

                // Minimums are checked before any change: level of at least 1, and wear and XP of
                // at least 0. The XP check uses the requested change, before capping. A failure
                // stops the loop, but weapons already changed are still saved.
                if (weapon.Level + changeWeaponData.LevelChange < 1 || weapon.Wear + changeWeaponData.WearChange < 0 || weapon.XP + changeWeaponData.XPChange < 0)
                {
                    var minValuesStr = $"wear - {weapon.Wear}, level - {weapon.Level}, xp - {weapon.XP}";
                    logger.LogWarning($"WeaponsChangeDatas failed to change data for weapon {weapon.Id} for account {accountId} the data cannot be lesser than minimum value: {minValuesStr}");

                    result.ErrorCode          = "SR_Store_WeaponChangeDataUnderMinValue";
                    result.MessageParameters  = new[] { minValuesStr };
                    break;
                }
                
                weapon.Wear += changeWeaponData.WearChange;
                // Wear is capped at 100, and WearChange is reduced to what was really applied. For
                // example, wear 90 with +20 gives 110, so WearChange becomes 10 and wear becomes
                // 100.
                if (weapon.Wear > 100)
                {
                    changeWeaponData.WearChange -= (weapon.Wear - 100);
                    weapon.Wear = 100;
                }

                // XP is clamped to the cap. For example, with a cap of 1000, XP 950 and +100,
                // XPChange becomes 50 and XP becomes 1000. A weapon already at or above the cap
                // gets no XP change at all, negative changes included, and reports XPChange 0.
                if (weapon.XP < maxXpNeededForWeaponLevel) //Below max level
                {
                    if (weapon.XP + changeWeaponData.XPChange <= maxXpNeededForWeaponLevel)
                    {
                        weapon.XP += changeWeaponData.XPChange;
                    }
                    else
                    {
                        changeWeaponData.XPChange = maxXpNeededForWeaponLevel - weapon.XP;
                        weapon.XP                 = maxXpNeededForWeaponLevel;
                    }
                }
                else
                {
                    changeWeaponData.XPChange = 0;
                }

                // Level has no upper cap here; only the lower bound checked above applies.
                weapon.Level += changeWeaponData.LevelChange;

                // The caller receives the NFT id when GetWeaponNftId returns one, otherwise the
                // game data id.
                changeWeaponData.UniqueId = weapon.GetWeaponNftId() ?? weapon.GameDataId;
                result.Data.Add(changeWeaponData);
            }

            if (result.Data.Count > 0)
            {
                dbContext.SaveChanges();
            }

            return result;
        }
        catch (Exception ex)
        {
            logger.LogError($"WeaponsChangeDatas exception: {ex}");
            result.ErrorCode = "SR_DataOrServiceError";
            result.MessageParameters = new[] { ex.Message };
           
            return result;    
        }
    }
    
    /// <summary>
    /// Creates an account weapon for each reward entry. Weapons whose game data marks them as NFTs
    /// are minted before being added.
    /// </summary>
    public async Task<BaseResponse<List<AccountWeapon>>> RewardWeapons(string accountId, List<RewardDismantleWeaponDto> weapons)
    {
        var result = new BaseResponse<List<AccountWeapon>>() { Data = new () };
        
        try
        {
            var weaponDatas = await gameDataService.GetWeaponDatas();
            // ToDictionary throws on duplicate IDs, which ends in the catch block. An empty
            // catalogue returns SR_Store_WeaponDataFetchFailed with no parameters.
            var weaponInfos = weaponDatas.ToDictionary(x => x.ID);
            if (weaponInfos == null || weaponInfos.Count == 0)
            {
                logger.LogError($"RewardWeapons failed to fetch weaponDatas");

                result.ErrorCode          = "SR_Store_WeaponDataFetchFailed";
                return result;
            }

            foreach (var newWeapon in weapons)
            {
                if (weaponInfos.TryGetValue(newWeapon.UniqueId, out var weaponInfo) == false)
                {
                    logger.LogWarning($"RewardWeapons failed to find weapon {newWeapon.UniqueId} in weaponDatas while trying to reward it to {accountId}");

                    result.ErrorCode          = "SR_Store_WeaponDataFetchFailed";
                    result.MessageParameters  = new[] { newWeapon.UniqueId };
                    break;
                }

                // Wear is capped at 100, and the capped value is also written back into the input
                // entry.
                newWeapon.Wear = Math.Min(newWeapon.Wear, 100);
                var weapon = new AccountWeapon()
                {
                    AccountId  = accountId,
                    GameDataId = newWeapon.UniqueId,
                    Level      = newWeapon.Level,
                    Wear       = newWeapon.Wear,
                    XP         = newWeapon.XP,
                    UtcCreated = DateTime.UtcNow
                };

                if (weaponInfo.IsNFT)
                {
                    // The mint uses the English localized name, falling back to the raw NameID
                    // when none is found.
                    var englishName = (await gameDataService.GetLocalization(weaponInfo.NameID))?.EN;
                    if (string.IsNullOrEmpty(englishName))
                    {
                        logger.LogWarning($"RewardWeapons failed to find english localization for {weaponInfo.NameID}, account - {accountId}");

                        englishName = weaponInfo.NameID; //Fallback, mint with weaponInfo.NameID
                    }

                    //minting
                    WeaponMintDto mintDto = new WeaponMintDto()
                    {
                        user_id     = accountId,
                        nft_name    = englishName,
                        token_id    = weaponInfo.TokenID,
                        nft_image   = weaponInfo.ImageName,
                        description = $"Minting {englishName} for user {accountId}",
                    };

                    var mintResult = await verkoClient.MintNftWeapon(mintDto);
                    if (mintResult.IsError)
                    {
                        logger.LogError("RewardWeapons failed to reward nft weapon " + newWeapon.UniqueId + " to " + accountId);

                        // The mint error may be a JSON body with a nested metadata message, which
                        // replaces the raw message when present. Text that is not JSON is kept as
                        // it is.
                        GameApiErrorResponse unpackedError = null;
                        try
                        {
                            unpackedError = JsonConvert.DeserializeObject<GameApiErrorResponse>(mintResult.Message);
                        }
                        catch (JsonReaderException)
                        {
                            // Plain text: the raw message is kept.
                        }
                        mintResult.Message   = unpackedError?.metadata?.message ?? mintResult.Message;
                        
                        // Only this exact lock message maps to the minting-disabled code; every
                        // other mint failure maps to minting failed.
                        result.ErrorCode         = mintResult.Message == "Transaction suspended because of reward distribution lock" ? "SR_Store_WeaponMintingDisabled" : "SR_Store_WeaponMintingFailed";
                        result.MessageParameters = new[] { newWeapon.UniqueId };
                        break;
                    }

                    // A minted weapon keeps the token id plus the image and index returned by the
                    // mint, and stays Pending.
                    weapon.TokenId  = weaponInfo.TokenID;
                    weapon.ImageUrl = mintResult.Data.image;
                    weapon.Index    = mintResult.Data.index;
                    weapon.Status   = EnumNftWeaponStatus.Pending;
                }

                // Weapons are saved together after the loop. A later failure still saves the
                // weapons rewarded, and minted, before it.
                dbContext.AccountWeapons.Add(weapon);
                result.Data.Add(weapon);
            }

            if (result.Data.Count > 0)
            {
                await dbContext.SaveChangesAsync();
            }

            return result;
        }
        catch (Exception ex)
        {
            // Weapons added to the context before the exception are not saved by this method, but
            // any mints already completed are not undone here.
            logger.LogError($"RewardWeapons exception: {ex}");

            result.ErrorCode = "SR_DataOrServiceError";
            result.MessageParameters = new[] { ex.Message };

            return result;
        }
    }
}
