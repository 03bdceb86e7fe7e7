/*
 * Maps the game's PostgreSQL schema for Entity Framework Core: one DbSet per stored entity or
 * view, a composed query of lend records, and helpers that run lending-offer database functions.
 * Callers query the DbSets and RepositoryLends directly. The four GetPossibleOffers methods pass
 * typed Npgsql parameters to set-returning SQL functions and turn the rows into
 * CharacterLendingOffer entities. When EF Core builds the model it runs OnModelCreating, which
 * sets table and view names, composite keys, indexes, default values and the relations that
 * RepositoryLends navigates. Most table names come from nameof, so renaming a DbSet property or
 * entity class can change the table it maps to.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using WelsaLor.Data.Entities;
using Common.SingularContext;
using Common;

namespace WelsaLor.Data
{
    /// <summary>
    /// Unit of work over the game database; an instance tracks the entities loaded through it until
    /// it is disposed.
    /// </summary>
    public class GameContext : DbContext
    {
        /// <summary>
        /// Typed options constructor, the form resolved when the context is registered with
        /// AddDbContext&lt;GameContext&gt;.
        /// </summary>
        public GameContext(DbContextOptions<GameContext> options)
            : base(options)
        {
        }
        /// <summary>
        /// Protected constructor taking untyped options, so a derived context can pass its own
        /// DbContextOptions&lt;TDerived&gt; through to DbContext.
        /// </summary>
        protected GameContext(DbContextOptions options) : base(options) { }

        /// <summary>
        /// Entities with no ToTable call in OnModelCreating get, by EF convention, a table named
        /// after their DbSet property (for example UserSession maps to "ActiveSessions"), unless
        /// the entity class carries its own table attribute.
        /// </summary>
        public DbSet<GameAssets> GameAssets { get; set; }
        public DbSet<AccountArena> AccountArenas { get; set; }
        public DbSet<ArenaBattle> ArenaBattles { get; set; }
        public DbSet<AccountMilestone> AccountMilestones { get; set; }
        public DbSet<PlayerAccount> PlayerAccounts { get; set; }
        public DbSet<UserSession> ActiveSessions { get; set; }
        public DbSet<GameSessionInfoRaw> GameSessionInfoRaws { get; set; }
        public DbSet<SessionStat> SessionStat { get; set; }
        public DbSet<VerkoSession> VerkoSessions { get; set; }
        public DbSet<GameSession> GameSession { get; set; }
        public DbSet<GameSessionTeam> GameSessionTeams { get; set; }
        public DbSet<PlayerSession> PlayerSession { get; set; }
        public DbSet<PlayerSessionWeapon> PlayerSessionWeapon { get; set; }
        public DbSet<ReaderPosition> ReaderPosition { get; set; }
        public DbSet<PlayerRewardHistory> PlayerRewardHistory { get; set; }
        public DbSet<DateRange> DateRanges { get; set; }
        public DbSet<EnumsList> EnumsLists { get; set; }
        public DbSet<LastTimeFuncCall> LastTimeFuncCalls { get; set; }
        public DbSet<WorkerState> WorkerStates { get; set; }
        public DbSet<PlayerWeaponStat> PlayerWeaponStats { get; set; }
        public DbSet<PlayerStat> PlayerStats { get; set; }
        public DbSet<PlayerCharacterWeaponStat> PlayerCharacterWeaponStat { get; set; }
        public DbSet<PlayerCharacterStat> PlayerCharacterStat { get; set; }
        public DbSet<PlayfabServerLog> PlayfabServerLogs { get; set; }
        public DbSet<Character> Characters { get; set; }
        /// <summary>
        /// Both sets are mapped with ToView and HasNoKey further down, so they are read-only: EF
        /// does not track or save their rows.
        /// </summary>
        public DbSet<UserGameSessions> UserGameSessionsView { get; set; }
        public DbSet<TransactionsAndOperations> TransactionsAndOperationsView { get; set; }
        public DbSet<AccountCharacter> AccountCharacters { get; set; }
        public DbSet<AccountCharacterSkin> AccountCharacterSkins { get; set; }
        public DbSet<CharacterHatching> CharacterHatchings { get; set; }
        public DbSet<AccountBooster> AccountBoosters { get; set; }
        public DbSet<LoadOut> LoadOuts { get; set; }
        public DbSet<LoadOutSlot> LoadOutSlots { get; set; }
        public DbSet<AccountLoadout> AccountLoadouts { get; set; }
        public DbSet<ItemCrafting> ItemCraftings { get; set; }
        public DbSet<GameVersion> GameVersions { get; set; }
        public DbSet<AccountTransaction> Transactions { get; set; }
        public DbSet<Operation> Operations { get; set; }
        public DbSet<UnityServerConnectionLog> UnityServerConnectionLogs { get; set; }
        public DbSet<UnityClientConnectionAttemptLog> UnityClientConnectionAttemptLogs { get; set; }
        public DbSet<Report> Reports { get; set; }
        public DbSet<AggregatedDateRangeValue> AggregatedDateRangeValues { get; set; }
        public DbSet<PlayerSessionReward> PlayerSessionRewards { get; set; }
        /// <summary>
        /// Holds CharacterLendingOffer rows in the "CharacterLending" table; the GetPossibleOffers
        /// helpers also materialise their raw SQL results through this set.
        /// </summary>
        public DbSet<CharacterLendingOffer> CharacterLending { get; set; }
        public DbSet<CharacterBorrow> CharacterBorrow { get; set; }
        public DbSet<HomeScreenImpression> HomeScreenImpressions { get; set; }
        public DbSet<PlayerGamesCount> PlayerGamesCount { get; set; }
        public DbSet<CharacterTalent> CharacterTalents { get; set; }
        public DbSet<CharacterTalentTier> CharacterTalentTiers { get; set; }

        /// <summary>
        /// Lend records per account, built from the borrows: the lender's side (no BorrowerId) and
        /// the borrower's side (no LenderId), each with the borrow's loan window and the offer's
        /// state and claim dates.
        /// </summary>
        public IQueryable<RepositoryLend> RepositoryLends =>
            (from b in CharacterBorrow
             join c in Characters on b.Lendign.NftId equals c.InternalId
             select new RepositoryLend
             {
                 // Lender-side row: LenderId comes from the offer reached through the Lendign
                 // navigation and BorrowerId is left null. The inner join drops a borrow whose
                 // offer NftId matches no Character.InternalId and repeats it once for each
                 // matching character, since InternalId is not unique.
                 CharacterId = c.Id, UtcLended = b.UtcStart, UtcLoanEnd = b.UtcEnd, State = (VerkoSdk.EnumLendingOfferState)b.Lendign.State,
                 LenderId = b.Lendign.LenderId, BorrowerId = null, LendClaimDate = b.Lendign.LendClaimDate,
                 LendClaimableListDate = b.Lendign.LendClaimableListDate, LendClaimableDate = b.Lendign.LendClaimableDate
             })
            .Concat(from b in CharacterBorrow
             join c in Characters on b.Lendign.NftId equals c.InternalId
             select new RepositoryLend
             {
                 // Borrower-side row for the same borrow: BorrowerId is the borrow's AccountId and
                 // LenderId is null. Concat becomes UNION ALL, so one borrow joined to one
                 // character gives exactly two rows. Example: borrow B of offer O (lender L) by
                 // account A gives (L, null) and (null, A), and both rows carry B's start and end
                 // dates.
                 CharacterId = c.Id, UtcLended = b.UtcStart, UtcLoanEnd = b.UtcEnd, State = (VerkoSdk.EnumLendingOfferState)b.Lendign.State,
                 LenderId = null, BorrowerId = b.AccountId, LendClaimDate = b.Lendign.LendClaimDate,
                 LendClaimableListDate = b.Lendign.LendClaimableListDate, LendClaimableDate = b.Lendign.LendClaimableDate
             });
        /// <summary>
        /// Event sets below use composite keys of AccountId plus an event or slot identifier, set
        /// in OnModelCreating, so each account holds at most one row per event.
        /// </summary>
        public DbSet<BattlePass> BattlePass { get; set; }
        public DbSet<BattlePassDailyMission> BattlePassDailyMissions { get; set; }
        public DbSet<GameModeEvent> GameModeEvents { get; set; }
        public DbSet<DailyVideoEvent> DailyVideoEvents { get; set; }
        public DbSet<DailyLoginEvent> DailyLoginEvents { get; set; }
        public DbSet<WeaponForgeEvent> WeaponForgeEvents { get; set; }
        public DbSet<BorrowUnlockEvent> BorrowUnlockEvents { get; set; }
        public DbSet<BorrowingEvent> BorrowingEvents { get; set; }
        public DbSet<EarnedLootbox> EarnedLootboxes { get; set; }
        public DbSet<AccountMarketingEvent> AccountMarketingEvents { get; set; }
        public DbSet<PlayerPurchases> PlayerPurchases { get; set; }
        public DbSet<AccountBan> AccountBans { get; set; }
        public DbSet<AccountBanReason> AccountBanReasons { get; set; }
        public DbSet<AccountReported> AccountReported { get; set; }
        public DbSet<AccountReportedReason> AccountReportedReasons { get; set; }
        public DbSet<CharacterBan> CharacterBans { get; set; }
        public DbSet<CharacterBanReason> CharacterBanReasons { get; set; }
        public DbSet<IAPTransaction> IAPTransactions { get; set; }
        public DbSet<ManageNftsHistory> ManageNftsHistory { get; set; }
        public DbSet<ManageUserItemsHistory> ManageUserItemsHistory { get; set; }
        public DbSet<TwoFactorAuthControlPanelWhitelist> TwoFactorAuthControlPanelWhitelists { get; set; }
        public DbSet<AccountWeapon> AccountWeapons { get; set; }
        public DbSet<AccountItem> AccountItems { get; set; }
        public DbSet<BlockchainItem> BlockchainItems { get; set; }
        public DbSet<FunctionsStopwatchStats> FunctionsStopwatchStats { get; set; }
        public DbSet<FunctionEndpoint> FunctionEndpoints { get; set; }
        public DbSet<MatchmakingAttemptLog> MatchmakingAttemptLogs { get; set; }
        public DbSet<OrchestrationServiceAnalyticsDataSnapshot> OrchestrationServiceAnalyticsDataSnapshots { get; set; }
        public DbSet<CharactersData> CharactersDatas { get; set; }
        public DbSet<GameyeServerLog> GameyeServerLogs { get; set; }
        public DbSet<RoomSelectionPolicy> RoomSelectionPolicies { get; set; }
        public DbSet<OrchestrationLocationRequirement> OrchestrationLocationRequirements { get; set; }
        public DbSet<MatchmakerTicket> MatchmakerTickets { get; set; }
        public DbSet<PlayerSessionStat> PlayerSessionStats { get; set; }
        public DbSet<CurrencyRate> CurrencyRates { get; set; }
        public DbSet<AccountWeaponMMR> AccountWeaponsMMR { get; set; }
        public DbSet<SingularEvent> SingularEvents { get; set; }
        public DbSet<TicketStateLog> TicketStateLogs { get; set; }
        public DbSet<CharacterMastery> CharacterMastery { get; set; }
        public DbSet<CharacterMasteryMission> CharacterMasteryMissions { get; set; }
        public DbSet<MissionEvent> MissionEvents { get; set; }
        public DbSet<MissionEventMission> MissionEventMissions { get; set; }
        public DbSet<AdPlacements> AdPlacements { get; set; }
        public DbSet<ChallengeEvent> ChallengeEvents { get; set; }
        public DbSet<InboxMessage> InboxMessages { get; set; }
        public DbSet<ReadInboxMessage> ReadInboxMessages { get; set; }
        public DbSet<InboxMessageReward> InboxMessageRewards { get; set; }
        public DbSet<SessionTeamsDifference> SessionsTeamsDifference { get; set; }
        public DbSet<NewAccountsQueue> NewAccountsQueue { get; set; }
        public DbSet<MatchmakingEvent> MatchmakingEvents { get; set; }
        public DbSet<UnityPlayerAccountMap> UnityPlayerAccountMaps { get; set; }
        public DbSet<GameServerLoadStat> GameServerLoadStats { get; set; }
        public DbSet<RewardToSend> RewardsQueue { get; set; }

        /// <summary>
        /// Runs fn_lending_get_available_offers with pageSize as its cnt argument and accountId as
        /// text. FromSqlRaw on an entity set needs the function's result columns to cover every
        /// mapped CharacterLendingOffer property, or materialisation fails. The call is sent only
        /// when ToListAsync enumerates the query.
        /// </summary>
        public async Task<List<CharacterLendingOffer>> GetPossibleOffers(string accountId,int pageSize)
        {
            return await  this.CharacterLending.FromSqlRaw("SELECT * from public.fn_lending_get_available_offers(@cnt, @account_id)",
                new NpgsqlParameter("cnt", NpgsqlDbType.Integer) { Value = pageSize },
                new NpgsqlParameter("account_id", NpgsqlDbType.Text) { Value =  accountId }).ToListAsync();
        }

        /// <summary>
        /// Same as GetPossibleOffers but also passes rarities as a PostgreSQL text[] parameter
        /// (Array OR Text type flags) to the by-rarity function.
        /// </summary>
        public async Task<List<CharacterLendingOffer>> GetPossibleOffersByRartiy(string accountId, int pageSize, string[] rarities)
        {
            return await this.CharacterLending.FromSqlRaw("SELECT * from public.fn_lending_get_available_offers_by_rarity(@cnt, @account_id, @rarity_list)",
                new NpgsqlParameter("cnt", NpgsqlDbType.Integer) { Value = pageSize },
                new NpgsqlParameter("account_id", NpgsqlDbType.Text) { Value = accountId },
                new NpgsqlParameter("rarity_list", NpgsqlDbType.Array | NpgsqlDbType.Text) { Value = rarities }
                ).ToListAsync();
        }

        /// <summary>
        /// Adds integer minLvl and maxLvl to the rarity filter. The parameter order in the SQL text
        /// (cnt, minlvl, maxlvl, account_id, rarity_list) must match the function's signature,
        /// because the arguments are bound by position in the call.
        /// </summary>
        public async Task<List<CharacterLendingOffer>> GetPossibleOffersByLevelAndRarity(string accountId, int minLvl, int maxLvl, int pageSize, string[] rarities)
        {
            return await this.CharacterLending.FromSqlRaw("SELECT * from public.fn_lending_get_available_offers_by_lvl_and_rarity(@cnt, @minlvl, @maxlvl, @account_id, @rarity_list)",
                new NpgsqlParameter("cnt", NpgsqlDbType.Integer) { Value = pageSize },
                new NpgsqlParameter("minlvl", NpgsqlDbType.Integer) { Value = minLvl },
                new NpgsqlParameter("maxlvl", NpgsqlDbType.Integer) { Value = maxLvl },
                new NpgsqlParameter("account_id", NpgsqlDbType.Text) { Value = accountId },
                new NpgsqlParameter("rarity_list", NpgsqlDbType.Array | NpgsqlDbType.Text) { Value = rarities }).ToListAsync();
        }

        public async Task<List<CharacterLendingOffer>> GetPossibleOffersByLevelAndRarityWithoutArenaPlayed(string accountId, int minLvl, int maxLvl, int pageSize, string[] rarities,string[] arenaPlayedCharacters)
        {
            return await this.CharacterLending.FromSqlRaw("SELECT * from public.fn_lending_get_available_offers_by_lvl_and_rarity_without_arena(@cnt, @minlvl, @maxlvl, @account_id, @rarity_list, @arena_played_characters)",
                new NpgsqlParameter("cnt", NpgsqlDbType.Integer) { Value = pageSize },
                new NpgsqlParameter("minlvl", NpgsqlDbType.Integer) { Value = minLvl },
                new NpgsqlParameter("maxlvl", NpgsqlDbType.Integer) { Value = maxLvl },
                new NpgsqlParameter("account_id", NpgsqlDbType.Text) { Value = accountId },
                new NpgsqlParameter("rarity_list", NpgsqlDbType.Array | NpgsqlDbType.Text) { Value = rarities },
                new NpgsqlParameter("arena_played_characters", NpgsqlDbType.Array | NpgsqlDbType.Text) { Value = arenaPlayedCharacters }
                ).ToListAsync();
        }
        /// <summary>
        /// Model configuration, applied once when EF Core builds the model rather than for each
        /// query. A change here alters the expected schema and needs a matching migration.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder mb)
        {
            mb.Entity<PlayerGamesCount>().ToTable($"{nameof(PlayerGamesCount)}");
            // Composite key: one games-count row per account and game type. A second row with the
            // same pair fails on insert.
            mb.Entity<PlayerGamesCount>().HasKey(x => new
            {
                x.AccountId,
                x.GameType
            });

            mb.Entity<AccountMarketingEvent>().ToTable($"{nameof(AccountMarketingEvent)}");

            // The table takes the DbSet property's name, not the class name:
            // nameof(CharacterTalents) gives "CharacterTalents". The key below allows one row per
            // talent per character.
            mb.Entity<CharacterTalent>().ToTable($"{nameof(CharacterTalents)}");
            mb.Entity<CharacterTalent>().HasKey(x => new
            {
                x.CharacterId,
                x.TalentId
            });
            // No ToTable call here, so the table name follows the DbSet property
            // CharacterTalentTiers; the key allows one row per character per Perk2Tier value.
            mb.Entity<CharacterTalentTier>().HasKey(x => new { x.CharacterId, x.Perk2Tier });

            
            mb.Entity<AccountArena>().ToTable($"{nameof(AccountArenas)}");
            mb.Entity<AccountArena>().HasKey(x => x.Id);
            mb.Entity<AccountArena>().HasIndex(x => x.AccountId);
            // Unique covering index: at most one arena row per account, event and premium flag,
            // with LeaderboardScore included so lookups on that triple can read the score from the
            // index.
            mb.Entity<AccountArena>().HasIndex(x =>new { x.AccountId, x.EventId,x.IsPremium })
                .IncludeProperties(x => x.LeaderboardScore).IsUnique();

            mb.Entity<ArenaBattle>().ToTable($"{nameof(ArenaBattles)}");
            // Four-part key: a battle is identified by arena, character, date and BattleId
            // together, so the same BattleId may appear under different arenas or characters.
            mb.Entity<ArenaBattle>().HasKey(x => new
            {
                x.ArenaId,
                x.CharacterId,
                x.Date,
                x.BattleId
            });



            mb.Entity<BattlePass>().ToTable($"{nameof(BattlePass)}");
            // One battle pass per account per event; its daily missions below add Day and
            // MissionID, giving one row per mission per day.
            mb.Entity<BattlePass>().HasKey(x => new {
                x.AccountId,
                x.EventId
            });
            mb.Entity<BattlePassDailyMission>().ToTable($"{nameof(BattlePassDailyMissions)}");
            mb.Entity<BattlePassDailyMission>().HasKey(x => new {
                x.AccountId,
                x.EventId,
                x.Day,
                x.MissionID
            });
            mb.Entity<GameModeEvent>().ToTable($"{nameof(GameModeEvent)}");
            mb.Entity<GameModeEvent>().HasKey(x => new {
                x.AccountId,
                x.EventId
            });
            mb.Entity<DailyVideoEvent>().ToTable($"{nameof(DailyVideoEvent)}");
            mb.Entity<DailyVideoEvent>().HasKey(x => new
            {
                x.AccountId,
                x.EventId
            });
            mb.Entity<DailyLoginEvent>().ToTable($"{nameof(DailyLoginEvent)}");
            mb.Entity<DailyLoginEvent>().HasKey(x => new
            {
                x.AccountId,
                x.EventId
            });
            mb.Entity<WeaponForgeEvent>().ToTable($"{nameof(WeaponForgeEvent)}");
            mb.Entity<WeaponForgeEvent>().HasKey(x => new
            {
                x.AccountId,
                x.EventId
            });
            mb.Entity<BorrowUnlockEvent>().ToTable($"{nameof(BorrowUnlockEvent)}");
            mb.Entity<BorrowUnlockEvent>().HasKey(x => new
            {
                x.AccountId,
                x.EventId
            });
            mb.Entity<BorrowingEvent>().ToTable($"{nameof(BorrowingEvent)}");
            mb.Entity<BorrowingEvent>().HasKey(x => new {
                x.AccountId,
                x.EventId
            });
            mb.Entity<EarnedLootbox>().ToTable($"{nameof(EarnedLootbox)}");
            // Keyed by slot rather than event: each account holds at most one earned lootbox in a
            // given SlotId.
            mb.Entity<EarnedLootbox>().HasKey(x => new {
                x.AccountId,
                x.SlotId
            });
            mb.Entity<HomeScreenImpression>().ToTable($"{nameof(HomeScreenImpression)}");
            mb.Entity<HomeScreenImpression>().HasIndex(x => x.AccountId);
            // Named index with AccountId ascending and UtcDate descending (IsDescending(false,
            // true)), matching queries for an account's most recent impressions first.
            mb.Entity<HomeScreenImpression>().HasIndex(x => new { x.AccountId, x.UtcDate })
                .HasDatabaseName("homescreenimpression_accountid_idx")
                .IsDescending(false, true);
            mb.Entity<CharacterLendingOffer>().ToTable($"{nameof(CharacterLending)}");
            mb.Entity<CharacterLendingOffer>().HasIndex(x => x.LenderId);
            mb.Entity<CharacterLendingOffer>().HasIndex(x => x.OfferId);
            // Separate single-column indexes for lookups by lender, by offer id and by NftId;
            // NftId is also the column RepositoryLends joins to Character.InternalId.
            mb.Entity<CharacterLendingOffer>().HasIndex(x => x.NftId);
            mb.Entity<CharacterBorrow>().ToTable($"{nameof(CharacterBorrow)}");
            mb.Entity<AccountBooster>().HasIndex(x => x.LastSessionId);
            // UniqueId is enforced unique in the database, while InternalId is only indexed and
            // may repeat.
            mb.Entity<Character>().HasIndex(x => x.UniqueId).IsUnique();
            mb.Entity<Character>().HasIndex(x => x.InternalId);
            mb.Entity<UnityServerConnectionLog>().ToTable($"{nameof(UnityServerConnectionLog)}");
            mb.Entity<UnityServerConnectionLog>().HasIndex(x => x.SessionId);
            mb.Entity<UnityServerConnectionLog>().HasIndex(x => x.UtcDate);
            // Covering index named explicitly: keyed on date, hosting provider and session, with
            // connection type, platform and the three ping percentiles included, so range scans
            // over dates can aggregate pings without reading the table.
            mb.Entity<UnityServerConnectionLog>().HasIndex(x => new
            {
                x.UtcDate,
                x.HostingProvider,
                x.SessionId
            }).IncludeProperties(x => new
            {
                x.ConnectionType,
                x.RuntimePlatform,
                x.Ping95,
                x.Ping90,
                x.Ping50
            }).HasDatabaseName("IX_UnityServerConnectionLog_Grafana_Full");
            // Two overlapping composite indexes, one led by HostRegion and one by SessionId, since
            // a B-tree index serves only filters on its leading columns.
            mb.Entity<UnityClientConnectionAttemptLog>().HasIndex(x => new {x.HostRegion,x.SessionId,x.AccountId,x.NetworkStartResult});
            mb.Entity<UnityClientConnectionAttemptLog>().HasIndex(x => new { x.SessionId, x.AccountId, x.NetworkStartResult });
            mb.Entity<AccountTransaction>().ToTable($"{nameof(AccountTransaction)}");
            mb.Entity<AccountTransaction>().HasIndex(x=>x.OId);
            // One-to-many relation from the Operations collection to each Operation's Transaction
            // navigation. The foreign key is inferred by EF convention from the entity classes.
            mb.Entity<AccountTransaction>().HasMany(x => x.Operations)
                .WithOne(x => x.Transaction);

            mb.Entity<AccountTransaction>().HasIndex(x => x.AccountId);
            // Composite (AccountId, Type) index for filtering an account's transactions by type;
            // the single AccountId index above serves account-only filters.
            mb.Entity<AccountTransaction>().HasIndex(x => new
            {
               x.AccountId,
               x.Type,
            });
            mb.Entity<AccountTransaction>().HasIndex(x => x.UtcCreated);

            mb.Entity<Operation>().ToTable($"{nameof(Operation)}");
            mb.Entity<Operation>().HasIndex(x => x.OId);
            // Single-property anonymous objects produce ordinary one-column indexes; the Status =
            // x.Status naming only labels the member.
            mb.Entity<Operation>().HasIndex(x => new {Status = x.Status});
            mb.Entity<Operation>().HasIndex(x => new { Type = x.Type });
            mb.Entity<Operation>().HasIndex(x => new { Type = x.Type,UtcCreated = x.UtcCreated });
            // Covering index on type, item and creation time that includes Value, so sums of Value
            // filtered on those columns can be answered from the index alone.
            mb.Entity<Operation>().HasIndex(x => new { Type = x.Type,Item = x.Item,UtcCreated = x.UtcCreated}).IncludeProperties(x => x.Value);
            mb.Entity<Operation>().HasIndex(x => new { UtcCreated = x.UtcCreated });
            mb.Entity<Operation>().HasIndex(x => new { Item = x.Item });
            // Unique per SessionId: storing raw info twice for the same session fails with a
            // unique violation.
            mb.Entity<GameSessionInfoRaw>().HasIndex(x => x.SessionId).IsUnique();
            // Database defaults: when a new GameSession's Status or GameVersion is left at its CLR
            // default, EF omits the column from the INSERT and PostgreSQL fills in EndedOk or the
            // given version text.
            mb.Entity<GameSession>().Property(x => x.Status).HasDefaultValue(EnumGameSessionStatus.EndedOk);
            mb.Entity<GameSession>().Property(x => x.GameVersion).HasDefaultValue("1.1-1.6");

            // Status first, then UtcSessionExpire, matching queries that pick sessions of one
            // status whose expiry falls in a range.
            mb.Entity<GameSession>().HasIndex(x => new { x.Status, x.UtcSessionExpire });
            mb.Entity<GameSession>().HasIndex(x => x.SessionID);
            mb.Entity<GameSession>().HasIndex(x => x.Date);
            mb.Entity<GameSession>().HasIndex(x => x.HostRegion);



            mb.Entity<PlayerCharacterStat>().Property(x => x.FirstBloodMatches).HasDefaultValue(0);
            // Statistics are stored per date range: one row per range, account and character.
            mb.Entity<PlayerCharacterStat>().HasKey(x => new
            {
                x.DateRangeId,
                x.AccountId,
                x.CharacterId
            });

            // Both (Sid, UserId) and Sid-only indexes exist, plus separate start and expiry time
            // indexes for range queries.
            mb.Entity<UserSession>().HasIndex(x => new { x.Sid, x.UserId});
            mb.Entity<UserSession>().HasIndex(x => new {  x.Sid});
            mb.Entity<UserSession>().HasIndex(x => new { x.UtcStarted });
            mb.Entity<UserSession>().HasIndex(x => new { x.UtcExpired });
            // Links each offer to its borrows through the Lendign navigation, the path
            // RepositoryLends takes to reach offer state and dates.
            mb.Entity<CharacterLendingOffer>().HasMany(x => x.CharacterBorrows)
                .WithOne(x => x.Lendign);
            mb.Entity<PlayerStat>().ToTable($"{nameof(PlayerStat)}");
            // One PlayerStat row per account per date range, so each range keeps its own totals.
            mb.Entity<PlayerStat>().HasKey(x => new
            {
                x.DateRangeId,
                x.AccountId
            });
            // Descending kills with AccountId as an ascending tie-breaker, including
            // TotalKills_Rank, lets a leaderboard query ordered by kills read ranks straight from
            // the index; the next two indexes repeat the pattern for FFA and TDN wins.
            mb.Entity<PlayerStat>().HasIndex(x => new
            {
                x.TotalKills,
                x.AccountId
            })
                .HasSortOrder(SortOrder.Descending, SortOrder.Ascending)
                .IncludeProperties(x => x.TotalKills_Rank);

            mb.Entity<PlayerStat>().HasIndex(x => new
            {
                x.FFAModeWins,
                x.AccountId
            })
                .HasSortOrder(SortOrder.Descending, SortOrder.Ascending)
                .IncludeProperties(x => x.FFAModeWins_Rank );

            mb.Entity<PlayerStat>().HasIndex(x => new
            {
                x.TDNModeWins,
                x.AccountId
            })
                .HasSortOrder(SortOrder.Descending, SortOrder.Ascending)
                .IncludeProperties(x => x.TDNModeWins_Rank);

            // Defaults of 0 apply only when EF leaves the column out of the insert, that is, when
            // the property holds its CLR default.
            mb.Entity<PlayerStat>().Property(x => x.FirstBloodMatches).HasDefaultValue(0);
            mb.Entity<PlayerStat>().Property(x => x.ValidNftFFaWinsRank).HasDefaultValue(0);
            mb.Entity<PlayerStat>().Property(x => x.ValidNftKillsRank).HasDefaultValue(0);

            // Table name from the class name via nameof, giving "PlayerCharacterStat".
            mb.Entity<PlayerCharacterStat>().ToTable($"{nameof(PlayerCharacterStat)}");
            mb.Entity<PlayerCharacterStat>().Property(x => x.FirstBloodMatches).HasDefaultValue(0);
            mb.Entity<PlayerCharacterStat>().HasKey(x => new
            {
                DateRangeId = x.DateRangeId,
                AccountId = x.AccountId,
                CharacterId = x.CharacterId
            });

            mb.Entity<AccountCharacter>().ToTable($"{nameof(AccountCharacter)}");
            // One ownership row per account and character; the HasOne/WithMany below ties it to
            // the account's Characters collection.
            mb.Entity<AccountCharacter>().HasKey(x => new
            {
                x.AccountId,
                x.CharacterId
            });
            mb.Entity<AccountCharacter>().HasOne(x => x.Account)
                .WithMany(x => x.Characters);

            mb.Entity<AccountCharacterSkin>().ToTable($"{nameof(AccountCharacterSkin)}");
            // Skins are owned per account and character, so the same SkinId can be owned for
            // different characters.
            mb.Entity<AccountCharacterSkin>().HasKey(x => new
            {
                x.AccountId,
                x.CharacterId,
                x.SkinId
            });

            mb.Entity<CharacterHatching>().ToTable($"{nameof(CharacterHatchings)}");
            // Hatching rows are identified by parent character and slot: each parent slot holds
            // one hatching record.
            mb.Entity<CharacterHatching>().HasKey(x => new
            {
                x.ParentCharacterId,
                x.Slot
            });

            mb.Entity<PlayerWeaponStat>().ToTable($"{nameof(PlayerWeaponStat)}");
            // Weapon statistics follow the date-range scheme of PlayerStat, adding WeaponID; the
            // character-weapon table below adds CharacterId as well.
            mb.Entity<PlayerWeaponStat>().HasKey(x => new
            {
                x.DateRangeId,
                x.AccountId,
                x.WeaponID
            });

            mb.Entity<PlayerCharacterWeaponStat>().ToTable($"{nameof(PlayerCharacterWeaponStat)}");
            mb.Entity<PlayerCharacterWeaponStat>().HasKey(x => new
            {
                x.DateRangeId,
                x.AccountId,
                x.CharacterId,
                x.WeaponID
            });

            // View names come from the DbSet property names, for example "UserGameSessionsView".
            // Without a key EF reads these rows but cannot update them.
            mb.Entity<UserGameSessions>().ToView($"{nameof(UserGameSessionsView)}").HasNoKey();
            mb.Entity<TransactionsAndOperations>().ToView($"{nameof(TransactionsAndOperationsView)}").HasNoKey();
            // The Npgsql provider quotes identifiers and PostgreSQL compares quoted names
            // case-sensitively, so the exact capitalisation given here is the column EF reads and
            // writes.
            mb.Entity<PlayerRewardHistory>().Property(x => x.Message).HasColumnName("Message"); //Колонка имела имя message, теперь имеет имя Message (с большой буквы)

            // New date ranges saved with IsCurrent false get the database default false.
            mb.Entity<DateRange>().Property(x => x.IsCurrent).HasDefaultValue(false);

            mb.Entity<EnumsList>().ToTable($"{nameof(EnumsList)}");
            // Rows are identified by enum name plus value, so one name can list many values, each
            // only once.
            mb.Entity<EnumsList>().HasKey(x => new { x.EnumName, x.PropertyValue });
            
            mb.Entity<AccountBooster>().ToTable($"{nameof(AccountBooster)}");
            mb.Entity<AccountReported>().ToTable($"{nameof(AccountReported)}");

            mb.Entity<GameVersion>().ToTable($"{nameof(GameVersion)}");
            // Versions are keyed per environment: one Version string may appear once per
            // Environment. The extra Version index includes the data and localization versions for
            // lookups by version alone.
            mb.Entity<GameVersion>().HasKey(x => new { x.Version, x.Environment });
            mb.Entity<GameVersion>().HasIndex(x => x.Version).IncludeProperties(x => new { x.GameDataVersion, x.LocalizationVersion });

            // String concatenation builds the plural name, "AccountMilestones", matching the DbSet
            // property.
            mb.Entity<AccountMilestone>().ToTable($"{nameof(AccountMilestone)}s");
            mb.Entity<AccountMilestone>().HasKey(x => x.Id);
            mb.Entity<AccountMilestone>().HasIndex(x => x.AccountId);
            mb.Entity<AccountMilestone>().HasIndex(x => new { x.AccountId, x.Milestone });

            mb.Entity<AccountBan>().HasIndex(x => x.AccountId);

            // Reports are looked up by Guid and by creation time through separate indexes, besides
            // the Id key.
            mb.Entity<Report>().ToTable(nameof(Report) + "s");
            mb.Entity<Report>().HasKey(x => x.Id);
            mb.Entity<Report>().HasIndex(x => x.Guid);
            mb.Entity<Report>().HasIndex(x => x.UtcDateCreated);



            // Plural table "AggregatedDateRangeValues"; DataType is indexed for filtering by kind
            // of value.
            mb.Entity<AggregatedDateRangeValue>().ToTable(nameof(AggregatedDateRangeValue) + "s");
            mb.Entity<AggregatedDateRangeValue>().HasKey(x => x.Id);
            mb.Entity<AggregatedDateRangeValue>().HasIndex(x => x.DataType);
            
            // Plural table "PlayerSessionRewards" with a single Id key.
            mb.Entity<PlayerSessionReward>().ToTable(nameof(PlayerSessionReward) + "s");
            mb.Entity<PlayerSessionReward>().HasKey(x => x.Id);
            
            // Indexes serve filters by status and disconnect reason, by user session, by account
            // plus session or expiry, and by start time.
            mb.Entity<PlayerSession>().HasIndex(x => new {x.Status, x.DisconnectReason});
            mb.Entity<PlayerSession>().HasIndex(x => x.UserSessionId);
            mb.Entity<PlayerSession>().HasIndex(x => new {x.PlayerAccountId, x.UserSessionId});
            mb.Entity<PlayerSession>().HasIndex(x => new { x.PlayerAccountId, x.UtcExpired });
            mb.Entity<PlayerSession>().HasIndex(x => new { x.UtcStarted});


            // IsCheckedByWorker is indexed for the scan of server logs not yet processed.
            mb.Entity<PlayfabServerLog>().HasIndex(x => x.ServerId);
            mb.Entity<PlayfabServerLog>().HasIndex(x => x.IsCheckedByWorker);
            // Covering index: a lookup by WorkerName returns the API, game data and localization
            // versions from the index.
            mb.Entity<WorkerState>().HasIndex(x => x.WorkerName).IncludeProperties(x => new { x.ApiVersion, x.GameDataVersion, x.LocalizationVersion });
            mb.Entity<ReaderPosition>().HasIndex(x => new { x.Date, x.ReaderId });
            mb.Entity<PlayerPurchases>().HasKey(x => x.Id);

            mb.Entity<IAPTransaction>().HasKey(p => p.Id);
            // ExternalTransactionId is unique, so the same external transaction cannot be recorded
            // twice; a second insert raises a unique violation.
            mb.Entity<IAPTransaction>().HasIndex(x => x.ExternalTransactionId).IsUnique();
            mb.Entity<AccountWeapon>().HasIndex(x => x.AccountId);
            mb.Entity<AccountWeapon>().HasIndex(x => x.Index);


            // Items are stored as one row per account and item id; repeated grants must update
            // that row, not insert another.
            mb.Entity<AccountItem>().HasKey(x => new
            {
                x.AccountId,
                x.ItemId
            });

            mb.Entity<BlockchainItem>().ToTable(nameof(BlockchainItem)+"s");
            // TokenId lookups get ItemId, TokenType and Collection from the index without reading
            // the table.
            mb.Entity<BlockchainItem>().HasIndex(x => x.TokenId).IncludeProperties(x => new { x.ItemId, x.TokenType, x.Collection });
            mb.Entity<BlockchainItem>().HasIndex(x => x.Collection);

            mb.Entity<OrchestrationLocationRequirement>().ToTable(nameof(OrchestrationLocationRequirement) + "s");
            // Location requirements are defined per build and hosting provider pair.
            mb.Entity<OrchestrationLocationRequirement>().HasKey(x => new
            {
                x.BuildId,
                x.HostProvider
            });
            mb.Entity<CharactersData>().HasIndex(x => x.CharacterId);

            // Two unique indexes over the same pair in opposite column order, so one rate per
            // currency per date is enforced, and queries may filter on either column first.
            mb.Entity<CurrencyRate>().HasIndex(p => new { p.RateDate, p.Currency }).IsUnique();
            mb.Entity<CurrencyRate>().HasIndex(p => new { p.Currency, p.RateDate }).IsUnique();

            mb.Entity<CharacterMastery>().ToTable($"{nameof(CharacterMastery)}");
            // Mastery is kept per account and character; its missions add MissionID, so each
            // mission appears once per character per account.
            mb.Entity<CharacterMastery>().HasKey(x => new {
                x.AccountId,x.CharacterId
            });
            mb.Entity<CharacterMasteryMission>().ToTable($"{nameof(CharacterMasteryMissions)}");
            mb.Entity<CharacterMasteryMission>().HasKey(x => new {
                x.AccountId,
                x.CharacterId,
                x.MissionID
            });
            mb.Entity<MissionEvent>().ToTable($"{nameof(MissionEvents)}");
            // Mission events follow the same scheme: one row per account per event, and one per
            // mission inside it.
            mb.Entity<MissionEvent>().HasKey(x => new {
                x.AccountId,
                x.EventId
            });
            mb.Entity<MissionEventMission>().ToTable($"{nameof(MissionEventMissions)}");
            mb.Entity<MissionEventMission>().HasKey(x => new {
                x.AccountId,
                x.EventId,
                x.MissionID
            });
            mb.Entity<AdPlacements>().ToTable($"{nameof(AdPlacements)}");
            // One row per account and ad placement.
            mb.Entity<AdPlacements>().HasKey(x => new {
                x.AccountId,
                x.PlacementId
            });
            mb.Entity<ChallengeEvent>().ToTable($"{nameof(ChallengeEvents)}");
            mb.Entity<ChallengeEvent>().HasKey(x => new {
                x.AccountId,
                x.EventId
            });

            // (AccountId, IsSelected) supports finding an account's selected loadout; the
            // AccountId index covers listing all loadouts.
            mb.Entity<AccountLoadout>().HasIndex(x => new
            {
                x.AccountId,
                x.IsSelected,
            });
            mb.Entity<AccountLoadout>().HasIndex(x => x.AccountId);

            mb.Entity<InboxMessage>().ToTable($"{nameof(InboxMessage)}");
            mb.Entity<InboxMessage>().HasKey(x => x.Id);
            mb.Entity<ReadInboxMessage>().ToTable($"{nameof(ReadInboxMessage)}");
            // Read markers are keyed by message and account, so marking the same message read
            // twice for one account conflicts.
            mb.Entity<ReadInboxMessage>().HasKey(x => new {
                x.MessageId,
                x.AccountId
            });
            mb.Entity<InboxMessageReward>().ToTable($"{nameof(InboxMessageReward)}");
            mb.Entity<InboxMessageReward>().HasKey(x => x.Id);
            // Rewards point at their message by MessageId, indexed for fetching a message's
            // rewards.
            mb.Entity<InboxMessageReward>().HasIndex(x => x.MessageId);
            
            // EventHashCode falls back to 0 in the database and is indexed for lookups by hash.
            mb.Entity<SingularEvent>().Property(x => x.EventHashCode).HasDefaultValue(0L);
            mb.Entity<SingularEvent>().HasIndex(x => x.EventHashCode);
            // Runs the base DbContext configuration after the mappings above.
            base.OnModelCreating(mb);
        }
    }
}
