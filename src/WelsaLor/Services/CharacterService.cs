/*
 * Builds character data for accounts and creates the matching database rows on first use. It
 * merges free characters stored in GameContext with NFT characters read through verkoClient. Free
 * characters become NFTCharacterData from an AccountCharacter row plus its CharactersDatas static
 * row. NFT characters come either straight from the API or from a stored Character row shaped by a
 * current lend record, and then pass NftDataValidityCheck, which gates them by the ownership
 * status CheckNftOwnershipStatus reads from the API. Reads such as GetCharacter and
 * CreateIfNotExists can insert Character and AccountCharacter rows as a side effect. Every method
 * shares one GameContext, so any SaveChangesAsync here also writes entity edits tracked earlier on
 * that context, including those made by fillNftProps.
 */
namespace WelsaLor.Services;

using System.Collections.Immutable;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities.GameContext;
using Common.Dto;
using static Common.Dto.GameData.Characters;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VerkoSdk;
using VerkoSdk.ApiModels.GameEconomy;
using Entities = Common.Data.Entities;

/// <summary>
/// One instance works through a single GameContext and its change tracker, so rows loaded or added
/// by one call are the same tracked objects a later call on the instance sees and saves.
/// </summary>
public class CharacterService : ICharacterService {
    private readonly VerkoClient verkoClient;
    private readonly GameContext dbContext;
    private readonly IGameDataService gameDataService;
    private readonly ILogger<CharacterService> logger;
    /// <summary>
    /// Level given to every character created by UnlockFreeCharacter; the game's level infos must
    /// contain an entry for it, or unlocking stops with SR_GameDataMissingError before anything is
    /// stored.
    /// </summary>
    private const int NEW_CHARACTER_DEFAULT_LEVEL = 1;
    /// <summary>
    /// Eight lend states: the same members as borrowedStates minus ClaimedBackBreach, ClaimedBack
    /// and CancelClaimed.
    /// </summary>
    public static readonly ImmutableList<EnumLendingOfferState> lendedStates = new[] {
            EnumLendingOfferState.Lended,
            EnumLendingOfferState.ClaimedAndLended,
            EnumLendingOfferState.Finished,
            EnumLendingOfferState.Canceled,
            EnumLendingOfferState.LendClaimed,
            EnumLendingOfferState.Breached,
            EnumLendingOfferState.BreachedLimbo,
            EnumLendingOfferState.BreachClaimed
    }.ToImmutableList();
    /// <summary>
    /// States that let a lend record count as current in CharacterToNFTCharacterData. EF translates
    /// the Contains call into an IN filter. A record in any other state is ignored even inside its
    /// time window, and the character then falls back to the static-data form.
    /// </summary>
    public static readonly ImmutableList<EnumLendingOfferState> borrowedStates = new[] {
            EnumLendingOfferState.Lended,
            EnumLendingOfferState.ClaimedAndLended,
            EnumLendingOfferState.Finished,
            EnumLendingOfferState.Canceled,
            EnumLendingOfferState.LendClaimed,
            EnumLendingOfferState.Breached,
            EnumLendingOfferState.BreachedLimbo,
            EnumLendingOfferState.BreachClaimed,
            EnumLendingOfferState.ClaimedBackBreach,
            EnumLendingOfferState.ClaimedBack,
            EnumLendingOfferState.CancelClaimed
    }.ToImmutableList();
    /// <summary>
    /// Default allowed set for NftDataValidityCheck when the caller passes null. Owner and Borrower
    /// pass, while Lender and NotAffiliated get their own error codes.
    /// </summary>
    private readonly HashSet<EnumNftOwnershipStatus> userNftPlayableStatuses =
            new() { EnumNftOwnershipStatus.Owner, EnumNftOwnershipStatus.Borrower };

    public CharacterService(
            VerkoClient verkoClient,
            GameContext dbContext,
            IGameDataService gameDataService,
            ILogger<CharacterService> logger)
    {
        this.verkoClient = verkoClient;
        this.dbContext = dbContext;
        this.gameDataService = gameDataService;
        this.logger = logger;
    }

    /// <summary>
    /// Returns the account's free characters first, then, unless returnOnlyFrees is set, every NFT
    /// the API reports for the account. Free characters come only from active database links. NFT
    /// entries come only from the API, so a stored NFT the API no longer returns is left out, and
    /// an NFT the API returns but the database lacks is stored on the spot. A free character whose
    /// static data is missing, disabled or fails to convert is dropped without an error.
    /// </summary>
    public async Task<List<VerkoClient.NFTCharacterData>?> GetCharacters(string accountId, bool returnOnlyFrees = false) {
        var allCharacters = await dbContext.AccountCharacters
                .Include(x => x.Character)
                .Where(x => x.AccountId == accountId && x.IsActive)
                .ToListAsync();
        // Deferred query over the in-memory list, so the IsNft filter runs again each time it is
        // enumerated, once for the ids and once in the loop. No database round trip is involved.
        var freeCharacters = allCharacters
                .Where(x => !x.Character.IsNft);
        List<VerkoClient.NFTCharacterData> freeNftCharData = new();
        var freeCharIds = freeCharacters
                .Select(x => x.Character.InternalId);
        // EF turns freeCharIds.Contains into a single IN query that loads static data for all free
        // characters at once, keyed by CharacterId. ToDictionaryAsync throws if two rows share a
        // CharacterId.
        var characterDatas = await dbContext.CharactersDatas
                .Where(x => freeCharIds.Contains(x.CharacterId))
                .ToDictionaryAsync(x => x.CharacterId);
        foreach (var accCharacter in freeCharacters) {
            // A missing entry leaves staticData null. FreeCharacterToCharacterData reports that as
            // an error and the character is skipped.
            characterDatas.TryGetValue(accCharacter.Character.InternalId, out var staticData);

            var freeCharacterResult =
                    await FreeCharacterToCharacterData(accCharacter, staticData);
            if (freeCharacterResult.IsError) continue;
            freeNftCharData.Add(freeCharacterResult.Data);
        }

        // Returns before any API call, so this path depends only on the database.
        if (returnOnlyFrees) {
            return freeNftCharData;
        }

        var playerNfts = await verkoClient.GetAllUserNftsWithInfoByApi(accountId);
        // A null reply and an empty reply are treated the same, so a failed API call looks like an
        // account with no NFTs and the free list is still returned.
        if (playerNfts == null || playerNfts.Count == 0) return freeNftCharData;

        foreach (var playerNftChar in playerNfts) {
            // NFT ids with this prefix are neither stored nor returned. The same prefix is refused
            // in GetSelectedCharacter, SelectCharacter, NftDataValidityCheck,
            // CheckUserCanPlayWithNFTErrorCode and the custom-status branch of CreateIfNotExists.
            if (playerNftChar.Id.StartsWith("CRCHAMPS-d0265d-")) continue;

            // For NFT rows, CreateFromNft sets UniqueId to the NFT id, so matching on UniqueId
            // finds the stored row for this API entry. Only links loaded above count, and those
            // are limited to active ones.
            var character = allCharacters.FirstOrDefault(x => x.Character.UniqueId == playerNftChar.Id);
            if (character == null) {
                // CreateFromNft looks up the link without the IsActive filter, so an inactive link
                // is returned as it is rather than duplicated. If a new Character row has to be
                // made and the API entry has null attributes, the NullReferenceException escapes
                // this method.
                character = await CreateFromNft(playerNftChar, accountId);
            }

            // Copies stored progress (level, talents, trophies, token, stats, perks) onto the API
            // object. In the other direction it writes the image and attributes into the tracked
            // entity. Those entity edits are not saved here, but the next SaveChangesAsync on this
            // context, such as one inside CreateFromNft for a later NFT in this loop, writes them.
            fillNftProps(character.Character, playerNftChar);
            // The API object itself is returned after fillNftProps has overwritten its stored
            // fields. If the link lookup returned null, fillNftProps does nothing and the entry
            // goes out as the API sent it.
            freeNftCharData.Add(playerNftChar);
        }

        return freeNftCharData;
    }

    /// <summary>
    /// Maps a rarity name to a tier from 1 to 5; for example "Gold" gives 3. The match is exact and
    /// case-sensitive, and any other text throws NotImplementedException.
    /// </summary>
    public int GetNftTierByRarity(string rarityClass) {
        return rarityClass switch {
                "Bronze" => 1,
                "Silver" => 2,
                "Gold" => 3,
                "Epic" => 4,
                "Legendary" => 5,
                _ => throw new NotImplementedException("GetNftTierByRarity rarityClass = " + rarityClass + " not implemented")
        };
    }

    /// <summary>
    /// Returns the InternalId of the account's selected character. The selected loadout is only
    /// compared against it and logged on mismatch; the result is the same either way.
    /// </summary>
    public async Task<string?> GetSelectedCharacter(string accountId) {
        var characterId = await dbContext.AccountCharacters.AsNoTracking()
                .Where(x => x.AccountId == accountId && x.IsSelected)
                .Select(x => x.Character.InternalId).FirstOrDefaultAsync();
        // The fallback runs when no row is marked selected or the selected id carries the refused
        // prefix. It takes the oldest non-NFT link by UtcCreated, ignores IsActive, and yields
        // null if the account has no free characters.
        if (string.IsNullOrEmpty(characterId) || characterId.StartsWith("CRCHAMPS-d0265d-")) {
            // There were no marked as selected, idk, first non-nft
            characterId = await dbContext.AccountCharacters.AsNoTracking()
                    .Where(x => x.AccountId == accountId && !x.Character.IsNft)
                    .OrderBy(x => x.UtcCreated)
                    .Select(x => x.Character.InternalId).FirstOrDefaultAsync();
        }

        if (!string.IsNullOrEmpty(characterId)) {
            var loadoutChar = await dbContext.AccountLoadouts
                    .Where(x => x.AccountId == accountId && x.IsSelected)
                    .Select(x => x.CharacterId).FirstOrDefaultAsync();
            // A missing selected loadout counts as a mismatch too. For example, selected "x" with
            // no loadout logs loadout as empty.
            if (string.IsNullOrEmpty(loadoutChar) || loadoutChar != characterId) {
                logger.LogError(
                        $"GetSelectedCharacter selected character differs from loadout, account - {accountId}, selected char - {characterId}, loadout - {loadoutChar}");
            }
        }
        return characterId;
    }

    /// <summary>
    /// Selects character for user, creates it if neccessary
    /// </summary>
    public async Task<SelectCharacterResponse> SelectCharacter(string accountId, string characterId) {
        // A null status set makes CreateIfNotExists use CheckUserCanPlayWithNFTErrorCode, so an
        // NFT can be selected only by an Owner or Borrower. A free character must already be
        // linked to the account. For an id with the refused prefix nothing is selected, and the
        // response carries CreateIfNotExists's error code.
        var newSelected = await CreateIfNotExists(accountId, characterId);
        if (newSelected.IsError() || characterId.StartsWith("CRCHAMPS-d0265d-")) {
            return new SelectCharacterResponse {
                    ErrorCode = newSelected.ErrorCode
            };
        }

        // Only the first selected row is cleared. When the account reselects its current
        // character, EF returns the same tracked instance CreateIfNotExists loaded, so it is set
        // false here and then true below, and ends up selected.
        var currentSelected = await dbContext.AccountCharacters
                .Where(x => x.AccountId == accountId && x.IsSelected)
                .FirstOrDefaultAsync();
        if (currentSelected != null)
            currentSelected.IsSelected = false;
        newSelected.Data.IsSelected = true;

        // Clearing the old flag and setting the new one go out in one SaveChangesAsync, so the
        // change is written as a single save.
        await dbContext.SaveChangesAsync();

        return new SelectCharacterResponse();
    }

    /// <summary>
    /// Get character for user
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="characterId"></param>
    /// <param name="userNftAllowedStatuses">Will return error if nft ownership status don't corresponds to any of this statuses.
    /// If null - only users with ownership will be alloved</param>
    public async Task<BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData>> GetCharacter(
            string accountId,
            string characterId,
            HashSet<EnumNftOwnershipStatus>? userNftAllowedStatuses = null) {
        // Find NFT data
        var character = await dbContext.Characters
                .FirstOrDefaultAsync(x => x.InternalId == characterId);

        // Free characters created by UnlockFreeCharacter share InternalId across accounts, so the
        // lookup above may return another account's row; here it only decides free versus NFT. An
        // unknown id is treated as an NFT: it is read from the API and its Character and
        // AccountCharacter rows are stored for this account before any ownership check, so a
        // request that then fails validation still leaves those rows behind.
        if (character == null) {
            var nftData = await verkoClient.GetNftDataByApi(characterId);
            if (nftData == null) return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_GameApiServiceError" };
            await CreateFromNft(nftData, accountId);

            // Validates the fresh API data, not a stored copy, so the lend and borrow fields are
            // whatever the API filled in.
            return await NftDataValidityCheck(accountId, characterId, nftData, userNftAllowedStatuses);
        }

        // For a free character the account must own a link; the Characters lookup above does not
        // check the account.
        if (!character.IsNft) {
            var accChar = await dbContext.AccountCharacters
                    .Include(x => x.Character)
                    .FirstOrDefaultAsync(x => x.AccountId == accountId && x.Character.InternalId == characterId);

            if (accChar == null) {
                logger.LogError(
                        $"GetCharacter cannot get free character {characterId} for user {accountId}");
                return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> {
                        ErrorCode = "SR_GetCharacter_GetFreeCharacterFailed",
                        MessageParameters = Array.Empty<string>()
                };
            }

            var staticData = await dbContext.CharactersDatas
                    .FirstOrDefaultAsync(x => x.CharacterId == accChar.Character.InternalId);

            var freeCharacterResult =
                    await FreeCharacterToCharacterData(accChar, staticData);
            // The conversion message travels as the only message parameter, so a caller can show
            // why static data was rejected.
            if (freeCharacterResult.IsError)
                return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> {
                        ErrorCode = "SR_GetCharacter_GetFreeCharacterFailed",
                        MessageParameters = new[] { freeCharacterResult.Message }
                };
            return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { Data = freeCharacterResult.Data };
        }

        // A stored NFT is built from the database and the current lend record, not the API. A null
        // result, from missing or disabled static data, becomes SR_DataOrServiceError in
        // NftDataValidityCheck.
        var storedNftData = await CharacterToNFTCharacterData(character, accountId);
        return await NftDataValidityCheck(accountId, characterId, storedNftData, userNftAllowedStatuses);
    }

    /// <summary>
    /// Batch form: takes account id to character id pairs and returns data per account. Accounts
    /// whose character is missing, fails conversion or fails validation get no entry at all rather
    /// than a null value.
    /// </summary>
    public async Task<Dictionary<string, VerkoSdk.VerkoClient.NFTCharacterData?>> GetCharacters(
            Dictionary<string, string> accountCharacters) {
        var accounts = accountCharacters.Keys;
        var characters = accountCharacters.Values;
        // The filter matches any listed account with any listed character, a cross product. For
        // example, {A: x, B: y} can also load A's link to y. The pair check in the loop drops such
        // rows.
        var accountCharacterTable =
                await dbContext.AccountCharacters.Include(x => x.Character).Where(x => accounts.Contains(x.AccountId) && characters.Contains(x.Character.InternalId)).ToListAsync();

        var retData = new Dictionary<string, VerkoSdk.VerkoClient.NFTCharacterData?>();
        var retTasks = new Dictionary<string, Task<BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData>?>>();

        var freeCharIds = accountCharacterTable.Where(x => !x.Character.IsNft).Select(x => x.Character.InternalId);
        var freeCharDatas = await dbContext.CharactersDatas.Where(x => freeCharIds.Contains(x.CharacterId))
                .ToDictionaryAsync(x => x.CharacterId, x => x);
        foreach (var character in accountCharacterTable) {
            if (!accountCharacters.TryGetValue(character.AccountId, out var charId) || charId != character.Character.InternalId) continue;
            if (character.Character.IsNft) {
                // Each stored NFT is built with its database queries awaited one at a time. Only
                // the ownership validations, which use verkoClient and not the context, are
                // started without awaiting and then awaited together below.
                var nftData = await CharacterToNFTCharacterData(character.Character, character.AccountId);
                // A null status set applies the default Owner or Borrower rule to every account in
                // the batch.
                retTasks.Add(character.AccountId, NftDataValidityCheck(character.AccountId, charId, nftData, null));
                continue;
            }

            freeCharDatas.TryGetValue(character.Character.InternalId, out var staticData);
            var freeCharacterResult = await FreeCharacterToCharacterData(character, staticData);
            if (freeCharacterResult.IsError) continue;
            retData[character.AccountId] = freeCharacterResult.Data;
        }

        if (retTasks.Count == 0) return retData;
        await Task.WhenAll(retTasks.Values);
        // Needs to be updated after await
        var nftIds = retTasks.Values.Where(x => x.Result?.Data != null).Select(x => x.Result!.Data!.Id);
        var characterNfts = await dbContext.Characters.Where(x => nftIds.Contains(x.UniqueId)).ToListAsync();
        foreach (var task in retTasks) {
            var nftData = task.Value.Result!.Data;
            if (nftData == null) continue;
            var characterNft = characterNfts.FirstOrDefault(x => x.UniqueId == nftData.Id);
            if (characterNft != null) {
                // As in the single-account GetCharacters, this writes image and attribute values
                // into tracked entities without saving them, and copies stored progress onto the
                // returned data.
                fillNftProps(characterNft, nftData);
            }
            retData[task.Key] = nftData;
        }

        return retData;
    }

    /// <summary>
    /// Checks, in this order: data present, ownership status readable from the API, id free of the
    /// refused prefix, then per status whether it is allowed and whether the lend and borrow fields
    /// match that role. For an allowed Borrower or Lender it clears the field of the other role on
    /// the same object it returns.
    /// </summary>
    private async Task<BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData>> NftDataValidityCheck(
            string accountId,
            string characterId,
            VerkoSdk.VerkoClient.NFTCharacterData nftData,
            HashSet<EnumNftOwnershipStatus>? userNftAllowedStatuses) {
        // A stored NFT without a current lend record and without enabled static data has no data
        // to check.
        if (nftData == null)
            return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_DataOrServiceError" };

        // The ownership call is made before the prefix check, so a refused id still costs an API
        // request.
        var ownershipStatus = await CheckNftOwnershipStatus(accountId, characterId);
        if (ownershipStatus == null) {
            logger.LogError($"CheckUserCanPlayWithNFTErrorCode Error from the gameAPI on character {characterId} account {accountId}");
            return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_CheckCharacterOwnerFailed" };
        }

        // CreateIfNotExists passes its own set through GetCharacter, and AddCharacterSkin narrows
        // it to Owner only.
        userNftAllowedStatuses ??= userNftPlayableStatuses;

        if (characterId.StartsWith("CRCHAMPS-d0265d-"))
            return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_DataOrServiceError" };

        switch (ownershipStatus) {
            // A borrower needs both fields set. CharacterToNFTCharacterData's borrower branch
            // satisfies this by placing one object in both fields, with LenderId null and
            // BorrowerId equal to the account. After the BorrowerId check, CurrentLendInfo is
            // dropped so the reply carries only borrow info.
            case EnumNftOwnershipStatus.Borrower:
                if (!userNftAllowedStatuses.Contains(ownershipStatus.Value)) {
                    logger.LogInformation(
                            $"CheckUserCanPlayWithNFTErrorCode account {accountId} is a borrower of character {characterId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> {
                            ErrorCode = "SR_CharacterIsBorrowed"
                    };
                }
                if (nftData.CurrentLendInfo == null || nftData.CurrentBorrowInfo == null) {
                    logger.LogWarning($"CharToNftData Missing borrower or lender info for character: {characterId} account: {accountId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_GetCharacter_BorrowerOrLenderInfoFailed" };
                }
                if (nftData.CurrentLendInfo.BorrowerId != accountId) {
                    logger.LogError($"CharToNftData wrong data in db: account is not the borrower, but should've been, character: {characterId} account: {accountId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData>{ ErrorCode = "SR_GetCharacter_BorrowerAccountInfoFailed" };
                }
                nftData.CurrentLendInfo = null;
                break;
            // An owner must have neither field set. Data built by the lender branch of
            // CharacterToNFTCharacterData has CurrentLendInfo set, so an account the API calls
            // Owner is rejected here while a current lend record of its own exists.
            case EnumNftOwnershipStatus.Owner:
                if (!userNftAllowedStatuses.Contains(ownershipStatus.Value)) {
                    logger.LogInformation(
                            $"CheckUserCanPlayWithNFTErrorCode account {accountId} is an owner of character {characterId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> {
                            ErrorCode = "SR_UserIsOwner"
                    };
                }

                if (nftData.CurrentLendInfo != null || nftData.CurrentBorrowInfo != null) {
                    logger.LogError($"CharToNftData wrong data in db: account is not the owner, but should've been, character: {characterId} account: {accountId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData>{ ErrorCode = "SR_GetCharacter_ExtraBorrowerOrLenderInfo" };
                }
                break;
            // A lender needs lend info naming the account as LenderId. Any borrow info is then
            // cleared from the reply.
            case EnumNftOwnershipStatus.Lender:
                if (!userNftAllowedStatuses.Contains(ownershipStatus.Value)) {
                    logger.LogInformation(
                            $"CheckUserCanPlayWithNFTErrorCode account {accountId} is a lender of character {characterId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> {
                            ErrorCode = "SR_OwnerWithLendedCharacter"
                    };
                }
                if (nftData.CurrentLendInfo == null) {
                    logger.LogWarning($"CharToNftData Missing lender info for character: {characterId} account: {accountId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_GetCharacter_BorrowerOrLenderInfoFailed" };
                }
                if (nftData.CurrentLendInfo.LenderId != accountId) {
                    logger.LogError($"CharToNftData wrong data in db: account is not the lender, but should've been, character: {characterId} account: {accountId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData>{ ErrorCode = "SR_GetCharacter_BorrowerAccountInfoFailed" };
                }
                nftData.CurrentBorrowInfo = null;
                break;
            // An unaffiliated account passes only when the caller's set includes NotAffiliated,
            // and no lend or borrow fields are checked.
            case EnumNftOwnershipStatus.NotAffiliated:
                if (!userNftAllowedStatuses.Contains(ownershipStatus.Value)) {
                    logger.LogInformation(
                            $"CheckUserCanPlayWithNFTErrorCode account {accountId} isn't an owner of character {characterId}");
                    return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> {
                            ErrorCode = "SR_WrongCharacterOwner"
                    };
                }
                break;
        }

        // Returns the same instance that was passed in, possibly with one info field cleared
        // above.
        return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { Data = nftData };
    }

    /// <summary>
    /// Builds response data for a stored character. A current lend record of this account decides
    /// the shape: a lender with no borrower gets lend info, an account matching a borrower with no
    /// lender gets borrow info (also as its lend info), and anyone else gets the plain static-data
    /// form. A record counts as current only if its state is in borrowedStates and the current
    /// time lies between UtcLended and UtcLoanEnd.
    /// </summary>
    public async Task<VerkoSdk.VerkoClient.NFTCharacterData?> CharacterToNFTCharacterData(
            Entities.Character character,
            string accountId) {
        // The time window is strict on both ends: a record whose UtcLoanEnd equals now, or whose
        // UtcLended equals now, is not current.
        var currDate = DateTime.UtcNow;
        // FirstOrDefaultAsync has no ordering, so if several current records match this character
        // and account, which one is used is not fixed.
        var lended = await dbContext.RepositoryLends.Where(x => x.CharacterId == character.Id &&
                                                                (x.LenderId == accountId || x.BorrowerId == accountId) &&
                                                                x.UtcLended < currDate &&
                                                                x.UtcLoanEnd > currDate &&
                                                                borrowedStates.Contains(x.State))
                .Select(x => new {
                        x.BorrowerId,
                        x.State,
                        x.LenderId,
                        x.UtcLended,
                        x.LendClaimDate,
                        x.LendClaimableListDate,
                        x.LendClaimableDate
                })
                .FirstOrDefaultAsync();

        string? additionalErrorMessage = null;
        // The lender shape requires BorrowerId to be null. A record with both LenderId and
        // BorrowerId set matches neither branch and falls through to the static-data form.
        if (lended?.LenderId == accountId && lended.BorrowerId == null) {
            var offer = await verkoClient.GetLendingOffer(lended.State, lended.LenderId!);
            // When no offer comes back, a warning with the state and lender key used for the
            // lookup is logged.
            if (offer == null) {
                logger.LogWarning($"CharToNftData offer null for LENDOFFER_{lended.State}_{lended.LenderId}");
                additionalErrorMessage = $"LENDOFFER_{lended.State}_{lended.LenderId}";
            }

            // This shape carries only the stored counters plus lend info: no image, attributes,
            // DNA, stats or perks.
            return new VerkoSdk.VerkoClient.NFTCharacterData {
                    Id = character.InternalId,
                    IsNft = character.IsNft,
                    Level = character.Level,
                    Name = character.Name,
                    CharacterToken = (int)character.CharacterToken,
                    ArenaLadderId = character.ArenaLadderId,
                    ArenaTrophies = character.ArenaTrophies,
                    TalentPoints = character.TalentPoints,
                    TalentLearnCount = character.TalentLearnCount,
                    TalentLearnCount2 = character.TalentLearnCount2,
                    TalentLearnCount3 = character.TalentLearnCount3,
                    CurrentLendInfo = new VerkoClient.NFTLendedInfo {
                            datetime = lended.UtcLended,
                            status = lended.State.ToString(),
                            BorrowerId = lended.BorrowerId,
                            LenderId = lended.LenderId,
                            LendClaimableListDate = lended.LendClaimableListDate,
                            LendClaimDate = lended.LendClaimDate,
                            LoanEnds = offer.LoanEnds,
                            PayEarnings = offer.PayEarnings,
                            Price = offer.Price,
                            Strings = offer.Strings
                    }
            };
        }
        // With no record, lended?.LenderId == null is true but accountId == lended?.BorrowerId
        // compares with null and is false, so this branch runs only for a real record with no
        // lender and this account as borrower.
        if (lended?.LenderId == null && accountId == lended?.BorrowerId) {
            var offer = await verkoClient.GetLendingOffer(lended.State, lended.BorrowerId);
            if (offer == null) {
                logger.LogWarning($"CharToNftData offer null for LENDOFFER_{lended.State}_{lended.BorrowerId}");
                additionalErrorMessage = $"LENDOFFER_{lended.State}_{lended.BorrowerId}";
            }

            var borrowed = new VerkoSdk.VerkoClient.NFTCharacterData {
                    Id = character.InternalId,
                    IsNft = character.IsNft,
                    Level = character.Level,
                    Name = character.Name,
                    CharacterToken = (int)character.CharacterToken,
                    ArenaLadderId = character.ArenaLadderId,
                    ArenaTrophies = character.ArenaTrophies,
                    TalentPoints = character.TalentPoints,
                    TalentLearnCount = character.TalentLearnCount,
                    TalentLearnCount2 = character.TalentLearnCount2,
                    TalentLearnCount3 = character.TalentLearnCount3,
                    CurrentBorrowInfo = new VerkoClient.NFTBorrowedInfo {
                            datetime = lended.UtcLended,
                            status = lended.State.ToString(),
                            BorrowerId = lended.BorrowerId,
                            LenderId = lended.LenderId,
                            LendClaimableListDate = lended.LendClaimableListDate,
                            LendClaimDate = lended.LendClaimDate,
                            LoanEnds = offer.LoanEnds,
                            PayEarnings = offer.PayEarnings,
                            Price = offer.Price,
                            Strings = offer.Strings
                    }
            };
            // The same object goes in both fields because NftDataValidityCheck's borrower case
            // requires both to be set, and it clears CurrentLendInfo afterwards.
            borrowed.CurrentLendInfo = borrowed.CurrentBorrowInfo;
            return borrowed;
        }

        // Static-data form, used when there is no current lend record or the record fits neither
        // shape above.
        var staticData = await dbContext.CharactersDatas.FirstOrDefaultAsync(x => x.CharacterId == character.InternalId);

        // Without static data, or with it disabled, the result is null. NftDataValidityCheck
        // answers that null with an error.
        if (staticData == null) {
            var error = $"Character data not found for character {character.InternalId} and account {accountId}";
            logger.LogError("FreeCharacterToCharacterData error: " + error);
            return null;
        }

        if (!staticData.IsEnabled) {
            var error = $"This character data is not enabled {character.InternalId} for account {accountId}";
            return null;
        }

        // Mirrors FreeCharacterToCharacterData but keeps the row's IsNft value and has no
        // try/catch, so bad AttributesJson or a failing stats lookup throws out to the caller.
        var nftData = new VerkoSdk.VerkoClient.NFTCharacterData {
                IsNft = character.IsNft,
                Level = character.Level,
                Id = character.InternalId,
                Genesis = false,
                Name = character.Name ?? character.InternalId,
                CharacterToken = (int)character.CharacterToken,
                ArenaLadderId = character.ArenaLadderId,
                ArenaTrophies = character.ArenaTrophies,
                TalentPoints = character.TalentPoints,
                TalentLearnCount = character.TalentLearnCount,
                TalentLearnCount2 = character.TalentLearnCount2,
                TalentLearnCount3 = character.TalentLearnCount3,
                ImageURL = character.ImageURL ?? string.Empty,
                Attributes = JsonConvert.DeserializeObject<List<VerkoClient.NFTAttribute>>(staticData.AttributesJson),
                Dna = staticData.Dna,
                StatsList = character.GetNftDynamicDataStats(dbContext),
                PerkList = character.GetNftPerkStats()
        };

        // Ladder 0 is reported as 1 in the returned data only; the stored entity keeps 0.
        if (nftData.ArenaLadderId == 0)
            nftData.ArenaLadderId = 1;

        return nftData;
    }

    /// <summary>
    /// An existing free link is returned without any ownership check. An existing NFT link is
    /// checked either with the default rule (Owner or Borrower) or against allowedStatuses. Without
    /// a link, GetCharacter is asked, and only NFT data leads to a new link. A free character with
    /// no link fails inside GetCharacter, so free links are created only by UnlockFreeCharacter.
    /// </summary>
    public async Task<BaseResponse<Entities.AccountCharacter>> CreateIfNotExists(
            string accountId,
            string characterId,
            HashSet<EnumNftOwnershipStatus>? allowedStatuses = null) {
        var accountCharacter = await dbContext.AccountCharacters
                .Include(x => x.Character)
                .FirstOrDefaultAsync(x => x.AccountId == accountId && x.Character.InternalId == characterId);

        if (accountCharacter != null) {
            if (!accountCharacter.Character.IsNft)
                return new BaseResponse<Entities.AccountCharacter> { Data = accountCharacter };

            // The null path reports the specific reason codes from
            // CheckUserCanPlayWithNFTErrorCode, while the explicit-set path reports a single
            // SR_CreateIfNotExists_NotAllowedUserNftStatus for any disallowed status.
            if (allowedStatuses == null) {
                var ownershipStatus = await CheckUserCanPlayWithNFTErrorCode(accountId, characterId);
                if (ownershipStatus.IsError()) {
                    logger.LogWarning(
                            $"CreateIfNotExists user {accountId} cannot play with character {characterId}, reason - {ownershipStatus.GetErrorMessage()}");
                    return new BaseResponse<Entities.AccountCharacter> { ErrorCode = ownershipStatus.ErrorCode };
                }
            }
            else {
                var ownershipStatus = await CheckNftOwnershipStatus(accountId, characterId);
                if (characterId.StartsWith("CRCHAMPS-d0265d-"))
                    return new BaseResponse<Entities.AccountCharacter> { ErrorCode = "SR_DataOrServiceError" };
                // A failed API call or an undefined value is a check failure.
                if (ownershipStatus == null)
                    return new BaseResponse<Entities.AccountCharacter> { ErrorCode = "SR_CheckCharacterOwnerFailed" };
                if (!allowedStatuses.Contains(ownershipStatus!.Value)) {
                    logger.LogWarning(
                            $"CreateIfNotExists character {characterId} for account {accountId} in not allowed status: {ownershipStatus}");
                    return new BaseResponse<Entities.AccountCharacter> {
                            ErrorCode = "SR_CreateIfNotExists_NotAllowedUserNftStatus"
                    };
                }
            }

            return new BaseResponse<Entities.AccountCharacter> { Data = accountCharacter };
        }

        // allowedStatuses flows on to NftDataValidityCheck, so a new NFT is held to the same rule
        // as an existing one.
        var getCharacterResult =
                await GetCharacter(accountId, characterId, allowedStatuses);
        if (getCharacterResult.IsError())
            return new BaseResponse<Entities.AccountCharacter> { ErrorCode = getCharacterResult.ErrorCode };

        if (getCharacterResult.Data.IsNft) {
            // If GetCharacter took its unknown-id path it has already stored the rows, so this
            // call finds and returns the existing link instead of adding a second one.
            accountCharacter = await CreateFromNft(getCharacterResult.Data, accountId);
        }

        return new BaseResponse<Entities.AccountCharacter> { Data = accountCharacter };
    }

    /// <summary>
    /// Lender and NotAffiliated are refused with their own codes; any other defined status, such as
    /// Owner or Borrower, is returned as data. Like NftDataValidityCheck, it calls the API before
    /// checking the refused prefix.
    /// </summary>
    public async Task<BaseResponse<EnumNftOwnershipStatus>> CheckUserCanPlayWithNFTErrorCode(string accountId, string characterId) {
        var ownershipStatus = await CheckNftOwnershipStatus(accountId, characterId);
        if (characterId.StartsWith("CRCHAMPS-d0265d-"))
            return new BaseResponse<EnumNftOwnershipStatus> { ErrorCode = "SR_DataOrServiceError" };

        if (!ownershipStatus.HasValue) {
            logger.LogError (
                    $"CheckUserCanPlayWithNFTErrorCode Error from the gameAPI on character {characterId} account {accountId}");
            return new BaseResponse<EnumNftOwnershipStatus> { ErrorCode = "SR_CheckCharacterOwnerFailed" };
        }

        switch (ownershipStatus.Value) {
            case EnumNftOwnershipStatus.Lender:
                logger.LogInformation(
                        $"CheckUserCanPlayWithNFTErrorCode account {accountId} cannot play with character {characterId} cause he's a lender");
                return new BaseResponse<EnumNftOwnershipStatus> {
                        ErrorCode = "SR_OwnerWithLendedCharacter"
                };
            case EnumNftOwnershipStatus.NotAffiliated:
                logger.LogInformation(
                        $"CheckUserCanPlayWithNFTErrorCode account {accountId} isn't an owner of character {characterId}");
                return new BaseResponse<EnumNftOwnershipStatus> {
                        ErrorCode = "SR_WrongCharacterOwner"
                };
        }

        return new BaseResponse<EnumNftOwnershipStatus> { Data = ownershipStatus.Value };
    }

    /// <summary>
    /// Converts the API's raw status to the enum. Both a null reply and a value with no named enum
    /// member return null, which callers report as SR_CheckCharacterOwnerFailed.
    /// </summary>
    public async Task<EnumNftOwnershipStatus?> CheckNftOwnershipStatus(string accountId, string characterId) {
        var ownershipStatus = await verkoClient.CheckNftOwnershipStatusByApi(accountId, characterId);
        if (ownershipStatus == null)
            return null;

        if (!Enum.IsDefined(typeof(EnumNftOwnershipStatus), ownershipStatus.Value)) {
            logger.LogError($"CheckNftOwnershipStatus returned status from gameApi not defined: {ownershipStatus}");
            return null;
        }

        return (EnumNftOwnershipStatus)ownershipStatus.Value;
    }

    /// <returns>Account character</returns>
    public async Task<BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData>> UnlockFreeCharacter(string accountId, string characterId) {
        // The lookup ignores IsActive, so an inactive link still counts as already unlocked. In
        // that case the existing data is returned together with the error code, and the data can
        // be null if GetCharacter fails.
        var existingCharacter = await dbContext.AccountCharacters
                .Where(t => t.AccountId == accountId && t.Character.InternalId == characterId)
                .FirstOrDefaultAsync();

        //Is current character already unlocked
        if (existingCharacter != null) {
            //Return existing character
            var existingCharacterResult = await GetCharacter(accountId, characterId);
            return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> {
                    ErrorCode = "SR_Milestone_FreeCharacterAlreadyUnlocked",
                    Data = existingCharacterResult.Data!
            };
        }

        // Both game data lists are loaded before either is checked, so the character must exist in
        // the character infos and NEW_CHARACTER_DEFAULT_LEVEL in the level infos before anything
        // is written.
        var allCharInfo = await gameDataService.GetCharacterInfos2();
        var levelInfos = await gameDataService.GetCharacterLevelInfos();
        Infos2? charInfo = allCharInfo.FirstOrDefault(x => x.ID == characterId);

        if (charInfo == null) {
            logger.LogError($"UnlockFreeCharacter Missing character info for character: {characterId}");
            return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_GameDataMissingError" };
        }

        var defaultLevel = NEW_CHARACTER_DEFAULT_LEVEL;
        if (levelInfos.FirstOrDefault(x => x.Level == defaultLevel) == null) {
            logger.LogError($"UnlockFreeCharacter Missing level info : {defaultLevel}");
            return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_GameDataMissingError" };
        }

        // Uses the static data's display name, falling back to the character id when the row is
        // absent or its name is null or empty.
        var characterName =
                dbContext.CharactersDatas.Where(x => x.CharacterId == characterId).FirstOrDefault()?.Name;

        if (string.IsNullOrEmpty(characterName)) {
            characterName = characterId;
        }

        // The unique id is per account, for example account "a1" and character "knight" give
        // "a1:knight". Each account therefore gets its own Character row sharing InternalId
        // "knight". An existing row with this key and no link is reused rather than duplicated.
        var uniqueId = accountId + ":" + characterId;
        var character = await dbContext.Characters
                .FirstOrDefaultAsync(x => x.UniqueId == uniqueId);

        if (character == null) {
            // Progress starts at zero, ladder at 1 and level at the default. Perk1 comes from the
            // game data's TalentID, and RarityClass is the name of EnumCharacterType.None.
            character = new Entities.Character {
                    IsNft = false,
                    Name = characterName,
                    ImageURL = string.Empty,
                    InternalId = characterId,
                    UniqueId = uniqueId,
                    CharacterToken = new decimal(0),
                    TalentPoints = 0,
                    TalentLearnCount = 0,
                    TalentLearnCount2 = 0,
                    TalentLearnCount3 = 0,
                    ArenaLadderId = 1,
                    ArenaTrophies = 0,
                    Level = defaultLevel,
                    UtcCreated = DateTime.UtcNow,
                    UtcUpdated = DateTime.UtcNow,
                    Perk1 = charInfo.TalentID,
                    RarityClass = VerkoClient.EnumCharacterType.None.ToString()
            };
            dbContext.Characters.Add(character);
        }

        // The link refers to the Character object through its navigation property, so the one
        // SaveChangesAsync below inserts both rows and EF fills in the foreign key.
        var newCharacter = new Entities.AccountCharacter {
                AccountId = accountId,
                Character = character,
                UtcCreated = DateTime.UtcNow,
                UtcUpdated = DateTime.UtcNow,
                IsActive = true
        };

        dbContext.AccountCharacters.Add(newCharacter);
        await dbContext.SaveChangesAsync();
        // Reread through GetCharacter so the reply has the same shape as other reads; that
        // requires enabled static data for the character.
        var getNewCharResult = await GetCharacter(accountId, characterId);
        if (getNewCharResult == null) {
            logger.LogError(
                    $"UnlockFreeCharacter character {characterId} wasn't created for account {accountId} but should've");
            return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { ErrorCode = "SR_GetCharacterForUserFailed" };
        }

        return new BaseResponse<VerkoSdk.VerkoClient.NFTCharacterData> { Data = getNewCharResult.Data };
    }

    /// <summary>
    /// The skin is found by CharacterType equal to the character id plus the skin id, and a
    /// VisibleStartDate still in the future rejects the call; a null date counts as visible. Only
    /// owners may add a skin to an NFT, while a free character passes if it is linked or can be
    /// linked. The new skin becomes the only selected one for that character.
    /// </summary>
    public async Task<BaseResponse<AccountCharacterSkinCloudData>> AddCharacterSkin(string accountId, string characterId, string skinId) {
        var skinData =
                (await gameDataService.GetCharacterSkins()).FirstOrDefault(x => x.CharacterType == characterId && x.SkinID == skinId);

        if (skinData == null) {
            logger.LogError($"BuyCharacterSkin - Skin data not found: {accountId}, character: {characterId}, skin: {skinId}");
            return new BaseResponse<AccountCharacterSkinCloudData> { ErrorCode = "SR_DataOrServiceError" };
        }

        if (skinData.VisibleStartDate != null && skinData.VisibleStartDate > DateTime.UtcNow)
            return new BaseResponse<AccountCharacterSkinCloudData> { ErrorCode = "SR_CharacterSkinNotVisible" };

        // Passing {Owner} rejects borrowers, lenders and unaffiliated accounts for NFT characters,
        // and the explicit set also makes a new NFT link possible here.
        var accountCharacterResponse =
                await CreateIfNotExists(accountId, characterId, new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Owner });
        if (accountCharacterResponse.IsError())
            return new BaseResponse<AccountCharacterSkinCloudData> {
                    ErrorCode = accountCharacterResponse.ErrorCode,
                    MessageParameters = accountCharacterResponse.MessageParameters
            };

        var existingSkin = await dbContext.AccountCharacterSkins
                .FirstOrDefaultAsync(x =>
                        x.AccountId == accountId && x.CharacterId == accountCharacterResponse.Data.CharacterId &&
                        x.SkinId == skinId);

        if (existingSkin != null) {
            logger.LogError($"BuyCharacterSkin - Skin already exists account: {accountId}, character: {characterId}, skin: {skinId}");
            return new BaseResponse<AccountCharacterSkinCloudData> { ErrorCode = "SR_CharacterSkinAlreadyExists" };
        }

        // ForEachAsync loads the account's other skins for this character as tracked rows and
        // clears their flag. That change is written together with the new skin by the single
        // SaveChangesAsync below.
        await dbContext.AccountCharacterSkins
                .Where(x => x.AccountId == accountId && x.CharacterId == accountCharacterResponse.Data.CharacterId)
                .ForEachAsync(x => x.IsSelected = false);

        var newSkin = new Entities.AccountCharacterSkin {
                AccountId = accountId,
                CharacterId = accountCharacterResponse.Data.CharacterId,
                SkinId = skinId,
                IsSelected = true,
                Owned = true,
                UtcCreated = DateTime.UtcNow
        };

        dbContext.AccountCharacterSkins.Add(newSkin);
        await dbContext.SaveChangesAsync();
        // CreateCloudData receives the public character id, not the database CharacterId stored on
        // the row.
        return new BaseResponse<AccountCharacterSkinCloudData> { Data = newSkin.CreateCloudData(characterId) };
    }

    /// <summary>
    /// Ensures both the Character row and this account's link. The overload saves the Character
    /// itself, and this method saves only when it has to add a link. An existing link is returned
    /// even if inactive and is not reactivated.
    /// </summary>
    public async Task<Entities.AccountCharacter?> CreateFromNft(
            VerkoSdk.VerkoClient.NFTCharacterData nftData,
            string accountId) {
        var character = await CreateFromNft(nftData);

        var accountCharacter = await dbContext.AccountCharacters.Include(x => x.Character)
                .FirstOrDefaultAsync(x => x.AccountId == accountId && x.CharacterId == character.Id);
        if (accountCharacter == null) {
            accountCharacter = new Entities.AccountCharacter
            {
                    AccountId = accountId,
                    CharacterId = character.Id,
                    UtcCreated = DateTime.UtcNow,
                    Character = character,
                    IsActive = true,
                    UtcUpdated = DateTime.UtcNow
            };
            dbContext.AccountCharacters.Add(accountCharacter);
            await dbContext.SaveChangesAsync();
        }

        return accountCharacter;
    }

    /// <summary>
    /// Database first by UniqueId; an unknown id is read from the API and stored, and a null API
    /// reply returns null without writing anything.
    /// </summary>
    public async Task<Entities.Character?> GetOrCreateFromNft(string characterId) {
        var character = await dbContext.Characters
                .FirstOrDefaultAsync(x => x.UniqueId == characterId);

        if (character == null) {
            var nftData = await verkoClient.GetNftDataByApi(characterId);
            if (nftData == null) return null;
            return await CreateFromNft(nftData);
        }
        return character;
    }

    /// <summary>
    /// An existing row is returned unchanged; nothing from nftData refreshes it. A new row copies
    /// the API values, and null attributes throw before the row is added, so nothing is stored in
    /// that case.
    /// </summary>
    public async Task<Entities.Character> CreateFromNft(VerkoSdk.VerkoClient.NFTCharacterData nftData) {
        var character = await dbContext.Characters
                .FirstOrDefaultAsync(x =>
                        x.UniqueId == nftData.Id);

        if (character == null) {
            character = new Entities.Character {
                    IsNft = true, // Do not use IsCharacterNft() here. Static method IsNftCharacter will be causing
                    // infinity call loop: IsNftCharacter -> GetCharacter -> CreateFromNft -> IsNftCharacter -> ...
                    Name = nftData.Name ?? nftData.Id,
                    ImageURL = nftData.ImageURL,
                    InternalId = nftData.Id,
                    UniqueId = nftData.Id,
                    CharacterToken = nftData.CharacterToken,
                    TalentLearnCount = nftData.TalentLearnCount,
                    TalentLearnCount2 = nftData.TalentLearnCount2,
                    TalentLearnCount3 = nftData.TalentLearnCount3,
                    TalentPoints = nftData.TalentPoints,
                    ArenaLadderId = nftData.ArenaLadderId,
                    ArenaTrophies = nftData.ArenaTrophies,
                    Level = nftData.Level,
                    UtcCreated = DateTime.UtcNow,
                    UtcUpdated = DateTime.UtcNow
            };

            if (nftData.Attributes == null) {
                logger.LogError($"CreateFromNft character attributes were null for character {nftData.Id}");
                throw new NullReferenceException("character attributes are null for " + nftData.Id);
            }

            // RarityClass comes from the attribute whose trait_type is exactly "Rarity Class", or
            // the empty string if there is none. The full attribute list is kept as JSON.
            character.RarityClass = nftData.Attributes.FirstOrDefault(x => x.trait_type == "Rarity Class")
                    ?.value ?? string.Empty;
            character.Attributes = JsonConvert.SerializeObject(nftData.Attributes);
            character.Perk1 = nftData.GetPerk1();
            character.Perk2 = nftData.GetPerk2();

            // Ladder 0 is stored as 1, the same normalization applied to returned data elsewhere
            // in this class.
            if (character.ArenaLadderId == 0)
                character.ArenaLadderId = 1;

            dbContext.Characters.Add(character);
            await dbContext.SaveChangesAsync();
        }

        return character;
    }

    /// <summary>
    /// Any exception, such as malformed AttributesJson or a failing stats lookup, becomes an error
    /// result with its message, so callers can skip a bad free character instead of failing. IsNft
    /// is always false in the result.
    /// </summary>
    private async Task<OperationResult<VerkoSdk.VerkoClient.NFTCharacterData>> FreeCharacterToCharacterData(Entities.AccountCharacter accCharacter, CharactersData? staticData) {
        try {
            var character = accCharacter.Character;

            if (staticData == null) {
                var error = $"Character data not found for character {character.InternalId} and account {accCharacter.AccountId}";
                logger.LogError("FreeCharacterToCharacterData error: " + error);
                return new OperationResult<VerkoSdk.VerkoClient.NFTCharacterData> { IsError = true, Message = error };
            }
            if (!staticData.IsEnabled) {
                var error = $"This character data is not enabled {character.InternalId} for account {accCharacter.AccountId}";
                return new OperationResult<VerkoSdk.VerkoClient.NFTCharacterData> { IsError = true, Message = error };
            }

            var nftData = new VerkoSdk.VerkoClient.NFTCharacterData {
                    IsNft = false,
                    Level = character.Level,
                    Id = character.InternalId,
                    Genesis = false,
                    Name = character.Name ?? character.InternalId,
                    CharacterToken = (int)character.CharacterToken,
                    ArenaLadderId = character.ArenaLadderId,
                    ArenaTrophies = character.ArenaTrophies,
                    TalentPoints = character.TalentPoints,
                    TalentLearnCount = character.TalentLearnCount,
                    TalentLearnCount2 = character.TalentLearnCount2,
                    TalentLearnCount3 = character.TalentLearnCount3,
                    ImageURL = character.ImageURL ?? "",
                    Attributes = JsonConvert.DeserializeObject<List<VerkoClient.NFTAttribute>>(staticData.AttributesJson),
                    Dna = staticData.Dna,
                    StatsList = character.GetNftDynamicDataStats(dbContext),
                    PerkList = character.GetNftPerkStats()
            };

            if (nftData.ArenaLadderId == 0)
                nftData.ArenaLadderId = 1;

            return new OperationResult<VerkoSdk.VerkoClient.NFTCharacterData> { Data = nftData };
        }
        catch (Exception e) {
            logger.LogError("FreeCharacterToCharacterData exception: " + e.Message);
            return new OperationResult<VerkoSdk.VerkoClient.NFTCharacterData> { IsError = true, Message = e.Message };
        }
    }

    /// <summary>
    /// Returns every talent row for each stored character linked to any listed account and matching
    /// any listed id, with no tier filter. The account and character filters form a cross product,
    /// as in the batch GetCharacters.
    /// </summary>
    public async Task<List<Entities.CharacterTalent>> GetCharacterTalents(List<string> accountIds, List<VerkoClient.NFTCharacterData> characters) {
        var ids = characters.Select(x => x.Id);
        var accountCharacter =
            await dbContext.AccountCharacters.Include(x => x.Character).Where(x => accountIds.Contains(x.AccountId) && 
                ids.Contains(x.Character.InternalId)).ToListAsync();

        if (accountCharacter == null) {
            return new List<Entities.CharacterTalent>();
        }
            
        // The ids are database CharacterId keys taken from the matched links, so the talent query
        // reads only rows of those characters.
        var characterIds = accountCharacter.Select(x => x.CharacterId);
        return await dbContext.CharacterTalents.Where(x => characterIds.Contains(x.CharacterId)).ToListAsync();
    }

    /// <summary>
    /// Uses only the first link matching any listed id, with no ordering, so when several
    /// characters are passed the talents of just one of them come back.
    /// </summary>
    public async Task<List<CharacterTalentCloudData>> GetCharacterTalents(string accountId, List<VerkoClient.NFTCharacterData> characters) {
        var ids = characters.Select(x => x.Id);
        var accountCharacter =
                await dbContext.AccountCharacters.Include(x => x.Character).FirstOrDefaultAsync(x => x.AccountId == accountId && ids.Contains(x.Character.InternalId));

        if (accountCharacter == null) {
            return new List<CharacterTalentCloudData>();
        }

        // The tier comes from the CharacterTalentTiers row for this character and its Perk2TierId.
        // With no such row the default value is used.
        var talentTier = await  dbContext.CharacterTalentTiers
                                .Where(x => x.CharacterId == accountCharacter.CharacterId && x.Perk2Tier == accountCharacter.Character.Perk2TierId)
                                .Select(x => x.TalentTier)
                                .FirstOrDefaultAsync();

        // The Perk2 check only changes the log text; the query below runs the same either way.
        if (accountCharacter.Character.Perk2 == "IronFist") {
            logger.LogInformation($"Character has perks with #{accountCharacter.Character.Perk2TierId} - #{talentTier}.");
        }
        else {
            logger.LogInformation($"Charcter has Eagle Eye. #{accountCharacter.Character.Perk2TierId} - #{talentTier}.");
        }

        // Keeps talents whose MinimumTier is at most the tier; for example, tier 2 keeps talents
        // needing 0, 1 or 2.
        return await dbContext.CharacterTalents.Where(x=> x.CharacterId == accountCharacter.CharacterId &&
                x.MinimumTier <= talentTier).Select(x => x.CreateCloudData(accountCharacter.Character.InternalId)).ToListAsync();
    }

    /// <summary>
    /// Syncs in two directions. The entity takes the ladder fix, image, rarity and attributes (only
    /// when the list is non-empty), and Perk1 and Perk2 only if still empty. The API data takes the
    /// token, stats, perks, name, ladder, trophies, level and talent counters from the entity.
    /// Nothing is saved here.
    /// </summary>
    private void fillNftProps(Entities.Character character, VerkoClient.NFTCharacterData playerNftChar) {
        // With no entity the API data is left exactly as received.
        if (character == null) return;

        if (character.ArenaLadderId == 0)
            character.ArenaLadderId = 1;

        // The image is overwritten even when the incoming value is null.
        character.ImageURL = playerNftChar.ImageURL;

        if (playerNftChar.Attributes?.Count > 0) {
            character.RarityClass =
                playerNftChar.Attributes.FirstOrDefault(x => x.trait_type == "Rarity Class")
                ?.value ?? string.Empty;
            character.Attributes = JsonConvert.SerializeObject(playerNftChar.Attributes);
        }
        else {
            logger.LogError($"fillNftProps attributes for {playerNftChar.Id} is null");
        }

        if (string.IsNullOrEmpty(character.Perk1)) {
            character.Perk1 = playerNftChar.GetPerk1();
        }

        if (string.IsNullOrEmpty(character.Perk2)) {
            character.Perk2 = playerNftChar.GetPerk2();
        }

        playerNftChar.CharacterToken = (int)character.CharacterToken;
        playerNftChar.StatsList = character.GetNftDynamicDataStats(dbContext);
        playerNftChar.PerkList = character.GetNftPerkStats();

        // The stored name wins; the API name is kept only when the entity's name is null.
        playerNftChar.Name = character.Name ?? playerNftChar.Name;
        playerNftChar.ArenaLadderId = character.ArenaLadderId;
        playerNftChar.ArenaTrophies = character.ArenaTrophies;
        playerNftChar.Level = character.Level;
        playerNftChar.TalentPoints = character.TalentPoints;
        playerNftChar.TalentLearnCount = character.TalentLearnCount;
        playerNftChar.TalentLearnCount2 = character.TalentLearnCount2;
        playerNftChar.TalentLearnCount3 = character.TalentLearnCount3;
    }

    /// <summary>
    /// An unknown id logs an error and returns false, so it reads the same as a free character. For
    /// free ids several rows share one InternalId, and all of them have IsNft false.
    /// </summary>
    public async Task<bool> IsNftCharacter(string characterInternalId) {
        var character = await dbContext.Characters
                .Where(x => x.InternalId == characterInternalId)
                .FirstOrDefaultAsync();

        if (character == null) {
            logger.LogError("[IsNftCharacter] Failed to find character by internal Id = " + characterInternalId);
            return false;
        }

        return character.IsNft;
    }

    /// <summary>
    /// Weighted sum of level and tier. For example, level 10 with multiplier 1.5 and tier 3 with
    /// multiplier 20 gives 15 + 60 = 75.
    /// </summary>
    public static decimal GetCharacterPower(int chLevel, decimal chLevelMultiplier, int chTier, decimal chTierMultiplier) {
        return chLevel * chLevelMultiplier + chTier * chTierMultiplier;
    }
}
