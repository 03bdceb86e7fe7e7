// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

using System.Text.Json;
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.GameEconomy;
using VerkoSdk.ApiModels.GameEconomy.Responses;
using VerkoSdk.ApiModels.User;
using VerkoSdk.Enums;

namespace VerkoSdk;

/// <summary>
/// Client of the game-economy and blockchain service. This stand-in keeps the service's state in
/// memory: accounts with wallets and token balances, character NFTs with their owner, borrower and
/// dynamic data, weapon NFTs, lending offers and events, and daily CRT reports. The program holds
/// one instance (a singleton); tests put state in through the seeding methods at the end.
///
/// An account is known once a seeding method has named it. Calls about an unknown account or NFT
/// answer as the callers expect from a failed call: IsError with a Message, or null.
/// </summary>
public partial class VerkoClient
{
    /// <summary>The service's message while reward distribution is locked.</summary>
    private const string TransactionsSuspendedMessage = "Transaction suspended because of reward distribution lock";

    // Ownership statuses as numbers, in the order of the callers' EnumNftOwnershipStatus.
    private const int StatusOwner = 0;
    private const int StatusBorrower = 1;
    private const int StatusLender = 2;
    private const int StatusNotAffiliated = 3;

    private static readonly string[] LendingEventNames =
    {
        nameof(LendingStatsData.direct_lendings_created),
        nameof(LendingStatsData.direct_lendings_unlisted),
        nameof(LendingStatsData.direct_lendings_withdrawn),
        nameof(LendingStatsData.public_borrow_started_count),
        nameof(LendingStatsData.public_borrow_ended_count),
        nameof(LendingStatsData.public_lendings_created),
        nameof(LendingStatsData.public_lendings_withdrawn)
    };

    private class Account
    {
        public DateTime? WalletLinkedUtc;
        public readonly Dictionary<string, decimal> Balances = new();
    }

    private class CharacterNft
    {
        public string OwnerId;
        public string BorrowerId;
        public DateTime? LentUtc;
        public NFTCharacterData Data;
        public NftDynamicData Dynamic;
    }

    private class WeaponNft
    {
        public string OwnerId;
        public string TokenId;
        public int Nonce;
        public int Index;
        public string Image;
        public List<NFTStat> Stats;
        public bool Burnt;
    }

    private readonly object sync = new();
    private readonly Dictionary<string, Account> accounts = new();
    private readonly Dictionary<string, CharacterNft> characters = new();
    private readonly List<WeaponNft> weapons = new();
    private readonly Dictionary<string, string> itemTokens = new();
    private readonly Dictionary<(EnumLendingOfferState, string), LendingOffer> lendingOffers = new();
    private readonly List<(string Name, DateTime AtUtc)> lendingEvents = new();
    private readonly Dictionary<string, CrtReportDto> crtReports = new();
    private bool transactionsSuspended;

    public VerkoClient()
    {
    }

    // ---------------------------------------------------------------- remote calls

    /// <summary>
    /// The character NFTs the account owns or borrows; null for an unknown account.
    /// </summary>
    public Task<List<NFTCharacterData>> GetAllUserNftsWithInfoByApi(string accountId)
    {
        lock (sync)
        {
            if (accountId == null || !accounts.ContainsKey(accountId))
                return Task.FromResult<List<NFTCharacterData>>(null);
            var list = characters.Values
                .Where(x => x.OwnerId == accountId || x.BorrowerId == accountId)
                .OrderBy(x => x.Data.Id, StringComparer.Ordinal)
                .Select(ToCharacterData)
                .ToList();
            return Task.FromResult(list);
        }
    }

    /// <summary>
    /// One character NFT; null for an unknown id.
    /// </summary>
    public Task<NFTCharacterData> GetNftDataByApi(string characterId)
    {
        lock (sync)
        {
            if (characterId == null || !characters.TryGetValue(characterId, out var nft))
                return Task.FromResult<NFTCharacterData>(null);
            return Task.FromResult(ToCharacterData(nft));
        }
    }

    /// <summary>
    /// The account's relation to a character NFT: 0 owner, 1 borrower, 2 owner that lent it out,
    /// 3 not affiliated; null for an unknown NFT.
    /// </summary>
    public Task<int?> CheckNftOwnershipStatusByApi(string accountId, string characterId)
    {
        lock (sync)
        {
            if (characterId == null || !characters.TryGetValue(characterId, out var nft))
                return Task.FromResult<int?>(null);
            int status;
            if (nft.BorrowerId != null && nft.BorrowerId == accountId)
                status = StatusBorrower;
            else if (nft.OwnerId == accountId)
                status = nft.BorrowerId != null ? StatusLender : StatusOwner;
            else
                status = StatusNotAffiliated;
            return Task.FromResult<int?>(status);
        }
    }

    /// <summary>
    /// The account's lending offer in the given state; null when there is none.
    /// </summary>
    public Task<LendingOffer> GetLendingOffer(EnumLendingOfferState state, string accountId)
    {
        lock (sync)
        {
            lendingOffers.TryGetValue((state, accountId), out var offer);
            return Task.FromResult(Copy(offer));
        }
    }

    /// <summary>
    /// The user's token and SFT balances above zero; an error for an unknown user.
    /// </summary>
    public Task<OperationResult<List<UserTokenBalance>>> GetUserSftsAndTokensByApi(GetUserSftsAndTokensDto dto, string itemTypes)
    {
        lock (sync)
        {
            if (dto.userId == null || !accounts.TryGetValue(dto.userId, out var account))
                return Task.FromResult(new OperationResult<List<UserTokenBalance>>
                {
                    IsError = true,
                    Message = $"User {dto.userId} not found",
                    Data = new List<UserTokenBalance>()
                });
            var balances = account.Balances
                .Where(x => x.Value > 0)
                .OrderBy(x => x.Key, StringComparer.Ordinal)
                .Select(x => new UserTokenBalance { tokenId = x.Key, amount = x.Value })
                .ToList();
            return Task.FromResult(new OperationResult<List<UserTokenBalance>> { Data = balances });
        }
    }

    /// <summary>
    /// Burns (transactionType Burn: userId, tokenId, amount) or grants (account_id, item_name,
    /// amount) token balances, item by item. A grant finds the token of item_name among the items
    /// added with AddBlockchainItem. Each item answers "success" or "failed" with a message; the
    /// call is an error when any item failed. Data is never null.
    /// </summary>
    public Task<OperationResult<List<ManageBlockchainItemResult>>> ManageBlockchainItems(List<ManageBlockchainItemsDto> items)
    {
        lock (sync)
        {
            var results = new List<ManageBlockchainItemResult>();
            foreach (var item in items)
            {
                var burn = item.transactionType == EnumCoreTransactionType.Burn;
                var accountId = burn ? item.userId : item.account_id;
                string tokenId = item.tokenId;
                if (!burn)
                    tokenId = item.item_name != null && itemTokens.TryGetValue(item.item_name, out var mapped) ? mapped : null;

                string error = null;
                if (transactionsSuspended)
                    error = TransactionsSuspendedMessage;
                else if (accountId == null || !accounts.TryGetValue(accountId, out var account))
                    error = $"User {accountId} not found";
                else if (tokenId == null)
                    error = $"Unknown item {item.item_name}";
                else
                {
                    account.Balances.TryGetValue(tokenId, out var balance);
                    if (burn && balance < item.amount)
                        error = $"Not enough {tokenId} to burn: {balance} held, {item.amount} asked";
                    else
                        account.Balances[tokenId] = burn ? balance - item.amount : balance + item.amount;
                }

                results.Add(new ManageBlockchainItemResult
                {
                    isError = error != null,
                    status = error == null ? "success" : "failed",
                    tokenId = tokenId,
                    item_name = item.item_name,
                    amount = item.amount,
                    metadata = new ManageBlockchainItemMetadata { message = error, is_blockchain = true }
                });
            }

            var failed = results.FirstOrDefault(x => x.isError);
            return Task.FromResult(new OperationResult<List<ManageBlockchainItemResult>>
            {
                IsError = failed != null,
                Message = failed?.metadata.message,
                Data = results
            });
        }
    }

    /// <summary>
    /// Adds the changes to the character NFT's dynamic data. Level, tokens, talent points and
    /// talents also change the NFT's data. Not OK for an unknown NFT.
    /// </summary>
    public Task<UpdateNftDynamicDataResult> UpdateNftDynamicDataStats(string nftUniqueId, NftDynamicData deltas)
    {
        lock (sync)
        {
            if (nftUniqueId == null || !characters.TryGetValue(nftUniqueId, out var nft))
                return Task.FromResult(new UpdateNftDynamicDataResult { IsOk = false, Message = $"NFT {nftUniqueId} not found" });

            var dynamic = nft.Dynamic;
            dynamic.level += deltas.level;
            dynamic.character_tokens += deltas.character_tokens;
            dynamic.earn_rate += deltas.earn_rate;
            dynamic.health += deltas.health;
            dynamic.shield += deltas.shield;
            dynamic.talent_points_available += deltas.talent_points_available;
            dynamic.talent_points_total += deltas.talent_points_total;

            var data = nft.Data;
            data.Level += deltas.level;
            data.CharacterToken += deltas.character_tokens;
            data.TalentPoints += deltas.talent_points_available;
            data.StatsList ??= new List<NFTStat>();
            foreach (var talent in deltas.talents ?? new List<Talent>())
            {
                var total = dynamic.talents.FirstOrDefault(x => x.name == talent.name);
                if (total == null)
                    dynamic.talents.Add(total = new Talent { name = talent.name });
                total.value += talent.value;

                var stat = data.StatsList.FirstOrDefault(x => x.name == talent.name);
                if (stat == null)
                    data.StatsList.Add(stat = new NFTStat { name = talent.name });
                stat.value += talent.value;
            }

            return Task.FromResult(new UpdateNftDynamicDataResult { IsOk = true });
        }
    }

    /// <summary>
    /// Mints a weapon NFT of the collection token_id to user_id, with the collection's next index
    /// and nonce. On error, Message holds a GameApiErrorResponse as JSON.
    /// </summary>
    public Task<OperationResult<WeaponMintResult>> MintNftWeapon(WeaponMintDto dto)
    {
        lock (sync)
        {
            string error = null;
            if (transactionsSuspended)
                error = TransactionsSuspendedMessage;
            else if (dto.user_id == null || !accounts.ContainsKey(dto.user_id))
                error = $"User {dto.user_id} not found";
            if (error != null)
                return Task.FromResult(new OperationResult<WeaponMintResult>
                {
                    IsError = true,
                    Message = JsonSerializer.Serialize(new GameApiErrorResponse
                    {
                        metadata = new GameApiErrorResponse.ErrorMetadata { message = error }
                    })
                });

            var collection = weapons.Where(x => x.TokenId == dto.token_id).ToList();
            var weapon = new WeaponNft
            {
                OwnerId = dto.user_id,
                TokenId = dto.token_id,
                Nonce = collection.Select(x => x.Nonce).DefaultIfEmpty(0).Max() + 1,
                Index = collection.Select(x => x.Index).DefaultIfEmpty(0).Max() + 1,
                Image = dto.nft_image,
                Stats = new List<NFTStat>()
            };
            weapons.Add(weapon);
            return Task.FromResult(new OperationResult<WeaponMintResult>
            {
                Data = new WeaponMintResult { image = weapon.Image, index = weapon.Index, nonce = weapon.Nonce }
            });
        }
    }

    /// <summary>
    /// Burns the weapon NFTs. All must be held by their user_id, otherwise nothing is burnt and
    /// the answer is an error.
    /// </summary>
    public Task<OperationResult> DismantleNftWeapon(WeaponsDismantleDto dto)
    {
        lock (sync)
        {
            if (transactionsSuspended)
                return Task.FromResult(new OperationResult { IsError = true, Message = TransactionsSuspendedMessage });

            var toBurn = new List<WeaponNft>();
            foreach (var burn in dto.burn_nfts ?? new List<WeaponDismantleDto>())
            {
                var weapon = weapons.FirstOrDefault(x => !x.Burnt && x.TokenId == burn.token_id && x.Nonce == burn.nonce);
                if (weapon == null || weapon.OwnerId != burn.user_id)
                    return Task.FromResult(new OperationResult
                    {
                        IsError = true,
                        Message = $"NFT {burn.token_id} nonce {burn.nonce} not held by user {burn.user_id}"
                    });
                toBurn.Add(weapon);
            }

            foreach (var weapon in toBurn)
                weapon.Burnt = true;
            return Task.FromResult(new OperationResult());
        }
    }

    /// <summary>
    /// Dynamic data of the weapon NFT with this collection token id and index; null when there is
    /// no such weapon (or it was burnt).
    /// </summary>
    public Task<DynamicDataResponseDto> GetWeaponDynamicData(string tokenId, int index)
    {
        lock (sync)
        {
            var weapon = weapons.FirstOrDefault(x => !x.Burnt && x.TokenId == tokenId && x.Index == index);
            if (weapon == null)
                return Task.FromResult<DynamicDataResponseDto>(null);
            return Task.FromResult(new DynamicDataResponseDto { Stats = CopyStats(weapon.Stats) });
        }
    }

    /// <summary>
    /// Stores the day's CRT report; a second report for the same date replaces the first.
    /// </summary>
    public Task SaveDailyCrtReportStats(CrtReportDto dto)
    {
        lock (sync)
        {
            crtReports[dto.date ?? string.Empty] = Copy(dto);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Accounts whose wallet was first linked between from and to (both included).
    /// </summary>
    public Task<List<string>> GetUsersFirstLinkWallets(DateTime from, DateTime to)
    {
        lock (sync)
        {
            var list = accounts
                .Where(x => x.Value.WalletLinkedUtc >= from && x.Value.WalletLinkedUtc <= to)
                .Select(x => x.Key)
                .OrderBy(x => x, StringComparer.Ordinal)
                .ToList();
            return Task.FromResult(list);
        }
    }

    /// <summary>
    /// The given accounts that have a linked wallet.
    /// </summary>
    public Task<List<string>> GeAllWallets(List<string> accountIds)
    {
        lock (sync)
        {
            var list = accountIds
                .Where(x => x != null && accounts.TryGetValue(x, out var account) && account.WalletLinkedUtc != null)
                .Distinct()
                .ToList();
            return Task.FromResult(list);
        }
    }

    /// <summary>
    /// Counts of the lending events between from and to (both included).
    /// </summary>
    public Task<OperationResult<LendingStatsData>> GetLendingStats(DateTime from, DateTime to)
    {
        lock (sync)
        {
            var inPeriod = lendingEvents.Where(x => x.AtUtc >= from && x.AtUtc <= to).ToList();
            int Count(string name) => inPeriod.Count(x => x.Name == name);
            return Task.FromResult(new OperationResult<LendingStatsData>
            {
                Data = new LendingStatsData
                {
                    direct_lendings_created = Count(nameof(LendingStatsData.direct_lendings_created)),
                    direct_lendings_unlisted = Count(nameof(LendingStatsData.direct_lendings_unlisted)),
                    direct_lendings_withdrawn = Count(nameof(LendingStatsData.direct_lendings_withdrawn)),
                    public_borrow_started_count = Count(nameof(LendingStatsData.public_borrow_started_count)),
                    public_borrow_ended_count = Count(nameof(LendingStatsData.public_borrow_ended_count)),
                    public_lendings_created = Count(nameof(LendingStatsData.public_lendings_created)),
                    public_lendings_withdrawn = Count(nameof(LendingStatsData.public_lendings_withdrawn))
                }
            });
        }
    }

    // ---------------------------------------------------------------- seeding and reading back

    /// <summary>
    /// While true, burns, grants, mints and dismantles fail with the service's
    /// "reward distribution lock" message.
    /// </summary>
    public bool TransactionsSuspended
    {
        get { lock (sync) return transactionsSuspended; }
        set { lock (sync) transactionsSuspended = value; }
    }

    /// <summary>
    /// Links a wallet to the account (making the account known), first linked at the given time.
    /// </summary>
    public void AddWallet(string accountId, DateTime firstLinkedUtc)
    {
        lock (sync)
            GetOrAddAccount(accountId).WalletLinkedUtc = firstLinkedUtc;
    }

    /// <summary>
    /// Sets the account's balance of a token or SFT (making the account known).
    /// </summary>
    public void SetTokenBalance(string accountId, string tokenId, decimal amount)
    {
        lock (sync)
            GetOrAddAccount(accountId).Balances[tokenId] = amount;
    }

    /// <summary>
    /// Tells the service which token an item name stands for, so that grants by item_name
    /// (ManageBlockchainItems) raise that token's balance.
    /// </summary>
    public void AddBlockchainItem(string itemName, string tokenId)
    {
        lock (sync)
            itemTokens[itemName] = tokenId;
    }

    /// <summary>
    /// Adds (or replaces) a character NFT owned by the account (making the account known). A copy
    /// is kept, marked IsNft; its lend and borrow info come from SetNftBorrower. The traits
    /// "Rarity Class", "Species", "Perk 1" and "Perk 2" in Attributes answer GetEnumCharacterType,
    /// GetSpecies, GetPerk1 and GetPerk2.
    /// </summary>
    public void AddNftCharacter(string accountId, NFTCharacterData character)
    {
        lock (sync)
        {
            GetOrAddAccount(accountId);
            var data = Copy(character);
            data.IsNft = true;
            data.CurrentLendInfo = null;
            data.CurrentBorrowInfo = null;
            characters[data.Id] = new CharacterNft
            {
                OwnerId = accountId,
                Data = data,
                Dynamic = new NftDynamicData { talents = new List<Talent>() }
            };
        }
    }

    /// <summary>
    /// Lends the character NFT to the borrower from now on (making the borrower known); null ends
    /// the loan.
    /// </summary>
    public void SetNftBorrower(string nftId, string borrowerAccountId)
    {
        lock (sync)
        {
            var nft = characters[nftId];
            if (borrowerAccountId != null)
                GetOrAddAccount(borrowerAccountId);
            nft.BorrowerId = borrowerAccountId;
            nft.LentUtc = borrowerAccountId == null ? null : DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Adds a weapon NFT of the collection tokenId to the account (making the account known),
    /// with its nonce, index and dynamic stats.
    /// </summary>
    public void AddNftWeapon(string accountId, string tokenId, int nonce, int index, List<NFTStat> stats = null)
    {
        lock (sync)
        {
            GetOrAddAccount(accountId);
            weapons.Add(new WeaponNft
            {
                OwnerId = accountId,
                TokenId = tokenId,
                Nonce = nonce,
                Index = index,
                Stats = CopyStats(stats) ?? new List<NFTStat>()
            });
        }
    }

    /// <summary>
    /// Sets the account's lending offer in the given state; null removes it.
    /// </summary>
    public void SetLendingOffer(EnumLendingOfferState state, string accountId, LendingOffer offer)
    {
        lock (sync)
        {
            if (offer == null)
                lendingOffers.Remove((state, accountId));
            else
                lendingOffers[(state, accountId)] = Copy(offer);
        }
    }

    /// <summary>
    /// Records a lending event for GetLendingStats. eventName is the name of a LendingStatsData
    /// counter, e.g. "direct_lendings_created".
    /// </summary>
    public void AddLendingEvent(string eventName, DateTime atUtc)
    {
        if (!LendingEventNames.Contains(eventName))
            throw new ArgumentException($"Unknown lending event {eventName}", nameof(eventName));
        lock (sync)
            lendingEvents.Add((eventName, atUtc));
    }

    /// <summary>
    /// The character NFT's dynamic data as the sum of all updates; null for an unknown NFT.
    /// </summary>
    public NftDynamicData GetNftDynamicData(string nftId)
    {
        lock (sync)
            return characters.TryGetValue(nftId, out var nft) ? Copy(nft.Dynamic) : null;
    }

    /// <summary>
    /// The CRT report stored for the date (yyyy-MM-dd); null when none was sent.
    /// </summary>
    public CrtReportDto GetCrtReport(string date)
    {
        lock (sync)
            return crtReports.TryGetValue(date, out var report) ? Copy(report) : null;
    }

    // ---------------------------------------------------------------- helpers

    private Account GetOrAddAccount(string accountId)
    {
        if (!accounts.TryGetValue(accountId, out var account))
            accounts[accountId] = account = new Account();
        return account;
    }

    /// <summary>
    /// A copy of the NFT's data with lend and borrow info filled from its loan, if any.
    /// </summary>
    private static NFTCharacterData ToCharacterData(CharacterNft nft)
    {
        var data = Copy(nft.Data);
        if (nft.BorrowerId != null)
        {
            var status = EnumLendingOfferState.Lended.ToString();
            data.CurrentLendInfo = new NFTLendedInfo
            {
                datetime = nft.LentUtc,
                status = status,
                BorrowerId = nft.BorrowerId,
                LenderId = nft.OwnerId
            };
            data.CurrentBorrowInfo = new NFTBorrowedInfo
            {
                datetime = nft.LentUtc,
                status = status,
                BorrowerId = nft.BorrowerId,
                LenderId = nft.OwnerId
            };
        }
        return data;
    }

    private static List<NFTStat> CopyStats(List<NFTStat> stats) =>
        stats?.Select(x => new NFTStat { name = x.name, value = x.value }).ToList();

    /// <summary>
    /// A deep copy, so that callers never share objects with the service's state.
    /// </summary>
    private static T Copy<T>(T value) where T : class =>
        value == null ? null : JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value));
}
