using System;
using Common.Dto.GameData;
using System.Linq;

namespace Common
{
    public static class Constants
    {
        #region STRING VALUES

        public const int MAX_EMOTES_COUNT = 6;

        public const string AUTCH_SCHEMA_BEARER = "Bearer";

        /// <summary>
        /// Our settings cache can live in memory for this long before being reloaded from Redis
        /// </summary>
        public const int SETTINGS_CACHE_TIMEOUT = 10;
        
        /// <summary>
        /// Any sync request to the server should never take this long, so that we have
        /// some flexibility for transporting it around and such.
        /// If we get higher times than this, we're probably in an inconsistent state and
        /// warnings should be logged.
        /// </summary>
        public const int SETTINGS_REQUEST_BORDERLINE_TIMEOUT_SECS = 9;
        
        /// <summary>
        /// Any sync request to the server should be bounded to this time, reported back to
        /// the client.
        /// </summary>
        public const int SETTINGS_REQUEST_TIMEOUT_SECS = 10;

        public const int MAX_PAGE_SIZE = 5000;

        /// <summary>
        /// Reservations under REDIS_ITEM_RESERVATIONS_KEY last 300 seconds, which is five minutes.
        /// </summary>
        public const int REDIS_RESERVE_TIME_SECS = 300;

        public const string AUTH_USER = "UserAuthPolicy";

        public const string AUTH_SERVER = "S2SAuthPolicy";

        public const string AUTH_CLAIM_USER_ID = "user_id";

        public const string AUTH_CLAIM_CLIENT_SCOPE = "client_scope";

        public const string AUTH_CLAIM_CLIENT_ID = "client_id";

        public const string PLATFORM_ANDROID = "android";

        public const string LOCALIZATION_GAME_DATA_KEY = "Localization";

        public const string IS_RECAPTCHA_REQUIRED_KEY = "is_recaptcha_required";

        public const string REDIS_HASH_EVENTS_KEY = "EventsHashListNew_";

        public const string REDIS_ITEM_RESERVATIONS_KEY = "Reserve_";

        #region EventCalendar

        public const string ARENA_ROYALE = "ArenaRoyale";

        public const string BATTLEPASS_TYPE = "BattlePass";

        public const string GAMEMODE_TYPE = "GameMode";
        
        public const string WEAPONFORGE_TYPE = "WeaponForge";
        
        public const string DAILY_VIDEO = "DailyVideo";
        
        public const string DAILY_LOGIN = "DailyLogin";

        public const string BORROWING = "Borrowing";

        public const string CHALLENGE = "ChallengeEvent";

        public const string MISSION_EVENT = "MissionEvent";
        
        public const string UPGRADECOST_EVENT = "UpgradeCostDiscountEvent";

        public const string BREEDING = "Breeding";

        #endregion

        #region Character
        public const int CHARACTER_BORROWTYPE_OWN = 0;

        public const int CHARACTER_BORROWTYPE_DIRECT = 1;

        public const int CHARACTER_BORROWTYPE_PUBLIC= 2;
        #endregion

        #endregion
    }

    public enum OnlineStatus
    {
        /// <summary>
        /// Started is 3 and 2 is unused, so stored values must not be renumbered.
        /// </summary>
        Connected,
        Disconnected,
        Started = 3
    }

    public enum MatchResult
    {
        None,
        Win,
        Draw,
        Lose
    }

    public enum EnumGameSessionStatus
    {
        None,
        EndedOk,
        Started,
        EndedOkWithDroppedPlayers,
        EndedPrematurely,
        EndedAllPlayersLeft,
        Expired,
        SessionWithNoPlayers,

        /// <summary>
        /// Session Closed because the Game Server finished before receiving the session Close call
        /// </summary>
        Aborted
    }

    public enum RegionPingsStatus
    {
        Empty,
        Partial,
        Full
    }

    /// <summary>
    /// Values start at 2 and are stored as numbers, so keep them fixed.
    /// </summary>
    public enum EnumTransactionStatus
    {
        Pending = 2,
        Success = 3,
        Failed = 4,
        ExceptionCaught = 5
    }

    #region Rewards

    public enum EnumOperationType
    {
        ItemReward = 1,
        ItemPayment = 2,
        StoreItemPurchase = 3,
            
        /// <summary>
        /// 4 is not assigned. New operation types take new numbers instead of filling gaps.
        /// </summary>
        ReceiptPayment = 5,

        RewardExecute = 6,
        BurnExecute = 7,
            
        RewardWeapon = 8,
        BurnWeapon = 9,
            
        RewardCharacter = 10,
        BurnCharacter = 11,
            
        ChangeWeapon = 12,
        ChangeCharacter = 13,
        AtomicOperation = 14,
        BattlePassReward = 15,
        RewardCharacterSkin = 16,
        BurnCharacterSkin = 17,
    }

    /// <summary>
    /// Queued is 0 and 1 is unused. The other values line up with EnumTransactionStatus.
    /// </summary>
    public enum EnumOperationStatus
    {
        Queued = 0,
            
        Pending = 2,
        Success = 3,
        Failed = 4,
            
        /// <summary>
        /// When the transaction failed, but the tx was executed.
        /// Issue: Some operations did happen in the blockchain, but not all
        /// Implement: Get and save on the db all successful steps
        /// </summary>
        SuccessInFailedTransaction = 5,
    }

    #endregion

    #region EnumTransactionType

    /// <summary>
    /// Values are implicit, so inserting a member shifts every one after it. Append new members at
    /// the end.
    /// </summary>
    public enum EnumTransactionType
    {
        /// <summary>
        /// When a player is rewarded from session rewards
        /// </summary>
        SessionReward,

        /// <summary>
        /// When a player receives an exp upon clean up, for example
        /// </summary>
        PlayerProgressionReward,

        CharacterLevelUp,
        CharacterUpgradeReroll,
        StoreDailyShopPurchase,
        StoreShardPurchase,

        ShopSpecialOfferPurchase,
        WeaponPurchase,
        OpenLootbox,
        ManualReset,
        SessionLenderReward,
        BoosterActivation,
        XPCardApply,
        EnergyCardPurchase,
        CareerXPReward,
        CareerItemReward,
        BundlePurchase,
        ConvertCrownToShards,
        ManualCPUserManagement,
        ManualChangeNftDynamicData,
        BattlePassTierCollect,
        BattlePassSkipTier,
        CollectEarnedLootbox,
        FinishEarnedLootbox,
        CareerPointReward,
        StartCrafting,
        FinishCrafting,

        /// <summary>
        /// when player is rewatded from crafting
        /// </summary>
        CraftingReward,
        WeaponUpgrade,
        WeaponRarityUpgrade,
        WeaponRarityDismantle,
        CollectNewEventReward,
        GameEventShardReward,
        ManageRaceTokens,
        /// <summary>
        /// Pinned at 35, so 34 is never used. Members after it continue from 36.
        /// </summary>
        UseRaceToken = 35,
        CharacterLevelUpReward,
        BurnBattlePassDoubler,
        ShopDataPurchase,
        AddVideoItem,
        ArenaLeaderboardReward,
        WeaponForge,
        DailyVideoReward,
        DailyLoginReward,
        BuyDailyLoginEventPaidTier,
        BurnBattlePassToken,
        LearnNewTalent,
        BorrowCharacter,
        ConvertGameItems,
        BuyBattlePassPaid,
        ConvertCreditToShards,
        ChangeNickName,
        ApplyWeaponChanges,
        ResetTalent,
        SacrificeWeapon,
        ExtraBattlePassReward,
        ShopPurchaseOffer,
        ShopPurchaseCantinaBox,
        ShopPurchaseCharacterToken,
        ShopPurchaseTopUp,
        SpeedUpEarnedLootboxOpen,
        VideoWatch,
        ClaimInboxMessageReward,
        CollectMissionEventFinalReward,
        CollectMissionEventMissionReward,
        CollectBattlePassDailyMissionReward,
        StartHatching,
        BuyCharacterSkin, 
        BuyPremiumArena, BuyFreeCharacter
    };

    #endregion

    #region ReportTypes

    /// <summary>
    /// Each permission is its own bit in a long, so a user's rights combine, e.g. GAMEDATA |
    /// REPORTS = 20. HOME is 0, so HasFlag(HOME) is true for every value, and it cannot be tested
    /// as a bit.
    /// </summary>
    [Flags]
    public enum ControlPanelPermission : long
    {
        HOME = 0,
        WHITELIST = 1,
        PREVIEW = 2,
        GAMEDATA = 4,
        TRANSACTIONS = 8,
        REPORTS = 16,
        REWARDLOGS = 32,
        SESSIONS = 64,
        GAMEVERSIONS = 128,
        DASHBOARD = 256,
        USERITEMMANAGEMENTADMIN = 512,
        USERITEMMANAGEMENTHISTORY = 1024,
        NFTMANAGEMENTHISTORY = 2048,
        WHITELIST2FA = 4096,
        SERVERSCONFIGURATION = 8192,
        INBOXES = 16384,
        INBOXESLITE = 32768,

        /// <summary>
        /// Has Create User, Add Item and Remove Item modal permissions from User Item Managemente
        /// </summary>
        USERITEMMANAGEMENTSTANDARD = 65536,
    }

    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255.
    /// </summary>
    public enum EnumReportType : byte
    {
        AccountStats = 1,
        CharacterStats = 2,
        TransactionsStats = 3,
        MarketingStats = 4,
        SessionStats = 5,
        PerformanceStats = 6,
        LendingStats = 7,
        GuestCrowns = 8,
    }

    public enum EnumReportStatus
    {
        Queued = 0,

        Pending = 2,
        Success = 3,
        Failed = 4,
    }
    #endregion

    /// <summary>
    /// Byte-backed like the report types, so values must stay within 0 to 255.
    /// </summary>
    public enum AggValuesType : byte
    {
        PlayersSessions = 0,
        PlayersUniqueUsers = 1,
        SpendsCrownCount  = 2,
        SpendsCrownAmount = 3,
        UnityServerConnectionWindowsDirect = 4,
        UnityServerConnectionIphoneDirect = 5,
        UnityServerConnectionAndroidDirect = 6,
        UnityServerConnectionWebGLDirect = 7,
        UnityServerConnectionWindowsRelayed = 8,
        UnityServerConnectionIphoneRelayed = 9,
        UnityServerConnectionAndroidRelayed = 10,
        UnityServerConnectionWebGLRelayed = 11,
        UnityServerConnectionOSXDirect = 12,
        UnityServerConnectionOSXRelayed = 13,
        DirectBorrowCount = 14,
        PublicBorrowCount = 15,
    }

    public enum AggDateRangeType : byte
    {
        Daily = 0,
        LastWeek = 1,
        LastMonth = 2
    }

    public enum ChartType
    {
        AreaChart = 0,
        LineChart = 1,
        ColumnChart = 2,
        BarChart = 3
    }

    /// <summary>
    /// This is not a flags enum. Values do not combine: Tutorial | TeamVsTeam = 3, which is
    /// FreeForAll.
    /// </summary>
    public enum GameTypeEnum
    {
        None = 0,
        Tutorial = 1,
        TeamVsTeam = 2,
        FreeForAll = 3,
        Practice = 8,
        KillStreak = 16,
    }

    public enum MatchmakingEventTypeEnum
    {
        StandbyActivationFailure = 0
    }

    /// <summary>
    /// 5 is unused. Values are compared as numbers, so keep them stable.
    /// </summary>
    public enum MatchmakerTicketStateEnum
    {
        Canceled = 0,
        
        Waiting = 1,

        Matched = 2,
        
        MatchFailed = 3,
        
        Used = 4,
        
        ConnectionFailed = 6,
        
        Completed = 7
    }

    /// <summary>
    /// Filters combine as bits, e.g. MMR | POWER = 5.
    /// </summary>
    [Flags]
    public enum MatchmakingTicketFilteringTypeEnum
    {
        MMR = 1,
        MATCHESPLAYED = 2,
        POWER = 4
    }
    
    public enum MatchmakingTicketOrderingTypeEnum
    {
        MMR = 1,
        POWER = 2
    }

    public enum MatchmakingTicketBalancingTypeEnum
    {
        MMR = 1,
        POWER = 2
    }

    public enum EnumScoreboardType
    {
        FfaWins = 1,

        TotalKills = 2
    }

    /// <summary>
    /// Declaration order differs from the numeric values: Standby is 2, and WaitingForFirstPlayer
    /// is 6. Compare states by name, never by position.
    /// </summary>
    public enum EnumServerState
    {
        Stopped = 0,
        Starting = 1,

        /// <summary>
        /// The GameServer MIGHT be standby.
        /// The server might be in standby mode or might have just reported that it is
        /// in standby mode. We will really only know after actually trying to set it to match.
        /// </summary>
        [Obsolete]
        WaitingForCloudAgent = 5,
        Standby = 2,
        WaitingForFirstPlayer = 6,
        WaitingForPlayers = 3,
        RunningGame = 4
    }

    public enum EnumConnectionType
    {
        None = 0,
        Relayed = 1,
        Direct = 2
    }

    public enum EnumServiceType
    {
        Unknown = 0,
        CantinaApi = 1,
        Matchmaking = 2,
        SessionInfoScanner = 3,
        ControlPanelBackend = 4,
        DynamicDataApi = 5,
        ConsoleTool = 6
    }

    public enum EnumCrudState
    {
        Read,
        Added,
        Updated,
        Deleted,
        Unchanged
    }
    
    public enum InboxMessageType
    {
        None,
        General,
        News,
        Reward
    }

    /// <summary>
    /// The members are escaped keywords, so their names match the C# type names as written.
    /// </summary>
    public enum GameDataTypes : byte
    {
        @int,

        @string,

        @decimal,

        DateTime,

        @bool
    }

    public enum PoolRewardTypeEnum
    {
        /// <summary>
        /// ID is the PoolId
        /// Quantity defines how many times the pool should be rolled 
        /// </summary>
        Pool,

        Item,
        Weapon,
        Character,
        BattlePassToken,
        VIPSubscription
    }

    /// <summary>
    /// Defines the method to be used when creating a new generator but the amount desired is less than one
    /// </summary>
    public enum PoolRngMethodEnum
    {
        /// <summary>
        /// Each roll has a chance to give the reward of the child generator
        /// </summary>
        RollEach,
        
        /// <summary>
        /// A single roll occurs on the child generators to choose the ones to create with quantity one
        /// </summary>
        ChooseOne,
    }

    public enum EnumRewardType
    {
        /// <summary>
        /// When the ID is the item ID
        /// Need - Quantity
        /// </summary>
        Item,

        /// <summary>
        /// When you need to create a weapon.
        /// Need - original weapon rarity, weapon type and collection ID
        /// </summary>
        Weapon,

        /// <summary>
        /// When you need to create a character.
        /// Need - original characer rarity, character specie
        /// </summary>
        Character,

        BattlePassToken,

        /// <summary>
        /// Score-like reward that increases the corresponding mission score for the period and rds.
        /// </summary>
        MissionScore
    }

    /// <summary>
    /// Success is 0 and every failure is negative, so a check for less than 0 catches all errors.
    /// </summary>
    public enum EnumReceiptValidationStatus
    {
        Successful = 0,

        ValidationError = -1,

        ParsingError = -2,

        DuplicatedReceipt = -3,
        
        DuplicatedExternalTransactionId = -4,
        
        InternalException = -5,

        UnknownPlatform = -6
    }

    /// <summary>
    /// Each login type is one bit, so an account may have several, e.g. Google | Apple = 6.
    /// </summary>
    [Flags]
    public enum EnumLoginTypeFlags
    {
        None = 0,
        Email = 1 << 0,
        Google = 1 << 1,
        Apple = 1 << 2,
        Immutable = 1 << 3,
    }

    /// <summary>
    /// Byte-backed. The lower-case member names are kept as they are, because renaming them changes
    /// their string form.
    /// </summary>
    public enum PriceType : byte
    {
        IAP,

        /// <summary>
        /// Ex: has to have ShardPrice!=null and CurrencyPrice==null
        /// </summary>
        crypto,

        item
    }

    public enum EnumSpecialOfferType : byte
    {
        DailyDeal,
        Calendar,
        StarterPack,
        NFTStarterPack,
    }

    public enum EnumMarketingEventType
    {
        Registration
    }

    public enum EnumRewardSendStatus
    {
        Processed = 0,
        Failed = 1,
        Pending = 2,
        WaitingForDistribution = 3,
        WaitingForUnlock = 4,
        Canceled = 5
    }

    //Copied from https://docs.unity3d.com/ScriptReference/RuntimePlatform.html
    public enum EnumRuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
        Lumin = 33,
        Stadia = 34,
        CloudRendering = 35,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38,
        EmbeddedLinuxArm64 = 39,
        EmbeddedLinuxArm32 = 40,
        EmbeddedLinuxX64 = 41,
        EmbeddedLinuxX86 = 42,
        LinuxServer = 43,
        WindowsServer = 44,
        OSXServer = 45
    }

    /// <summary>
    /// Each check sets its own bit, e.g. IsAndroid | BuildMod = 9.
    /// </summary>
    [Flags]
    public enum CheatFlagsEnum
    {
        #region BASIC CHECKS (bits between 1 and 2^6 - 1, 0 and 63)

        [System.ComponentModel.DataAnnotations.Display(Description = "Platform is Android")]
        IsAndroid = 1 << 0,

        [System.ComponentModel.DataAnnotations.Display(Description = "Fingerprint is incorrect")]
        Fingerprint = 1 << 1,

        [System.ComponentModel.DataAnnotations.Display(Description = "Has overlay permission")]
        OverlayPermission = 1 << 2,

        [System.ComponentModel.DataAnnotations.Display(Description = "The build is modded")]
        BuildMod = 1 << 3,

        [System.ComponentModel.DataAnnotations.Display(Description = "App not from official install source")]
        InstallSource = 1 << 4,

        #endregion
    }

    public enum EnumNftWeaponStatus
    {
        RegularWeapon = 0,
        Pending = 1,
        WorkableNft = 2,
        Withdrawed = 3,
        CorruptedOnMint = 4,
        CorruptedOnBurn = 5,
        Dismantled = 6,
    }

    public enum EnumWorkerSeverity
    {
        /// <summary>
        /// Won't execute
        /// </summary>
        Disabled,

        /// <summary>
        /// Will execute and report issues through Email only
        /// </summary>
        MonitorEmail,

        /// <summary>
        /// Will execute and report issues through Slack only
        /// </summary>
        MonitorSlack,

        /// <summary>
        /// Will execute and report issues both on Email and Slack 
        /// </summary>
        MonitorSlackAndEmail,

        /// <summary>
        /// Will execute and report issues both on Email, Slack and phone
        /// </summary>
        MonitorSlackAndEmailAndPhone,

        /// <summary>
        /// Will execute and won't monitor the worker
        /// </summary>
        NoMonitor
    }

    public enum EnumNftOwnershipStatus
    {
        /// <summary>
        /// NFT is on the account wallet
        /// </summary>
        Owner,

        /// <summary>
        /// NFT is currently Borrowed by the player from another source
        /// </summary>
        Borrower,

        /// <summary>
        /// NFT is currently Lended by the player to someone else
        /// </summary>
        Lender,

        /// <summary>
        /// Reserved
        /// </summary>
        NotAffiliated
    }

    /// <summary>
    /// Background workers use low numbers and services start at 1000. Add new workers below 1000 so
    /// the two ranges never meet.
    /// </summary>
    public enum EnumWorkerName
    {
        None = 0,

        ProfileUpdater = 1,

        RewardsSender = 2,

        SessionRawScanner = 3,

        /// <summary>
        /// Status: On-Hold due to deprecation of blockchain events
        /// </summary>
        [Obsolete]
        PlayerNftGrabber = 4,

        /// <summary>
        /// Now on CantinaApi
        /// _TEMP: To be deprecated in new API
        /// </summary>
        [Obsolete]
        EnergyRegenerator = 5,

        /// <summary>
        /// Grabs the daily store and special offers
        /// </summary>
        OffersGrabber = 6,

        NftDataSender = 7,

        /// <summary>
        /// Updates the AggregatedData table daily at 23h59
        /// </summary>
        AggregateDataUpdater = 8,

        /// <summary>
        /// !!!!!_TEMPORARY_!!!!!
        /// </summary>
        TemporaryUserPurchasesWorker = 9,

        /// <summary>
        /// To be deprecated in new API
        /// </summary>
        [Obsolete]
        BattlePassRegenerator = 10,

        ReCaptchaActivator = 11,
        CurrencyRatesFiller = 12,

        /// <summary>
        /// Status: Rate limit issues and needs to be reimplemented
        /// </summary>
        NewAccountsQueueUpdater = 13,

        EventSetupIdUpdater = 14,

        ArenaRewardDistributor = 15,

        BlockchainUpdater = 16,

        PlayerAccountSourceUpdater = 17,

        CantinaApi = 1000,
        DynamicDataApi = 1001,
        ControlPanelApi = 1002,
        Matchmaking = 1003,
        SessionInfoScanner = 1004
    }

    public enum InboxMessageSenderType
    {
        None,
        Admin,
        BattlePass,
        Event,
        Arena,
        RewardsSender
    }

    public enum RewardSpreadsheetTitleEnum
    {
        StreamerOfTheWeek,
        PostOfTheWeek,
        Leaderboard,
        BugBounty,
    }

    /// <summary>
    /// Values are not in declaration order: UnexpectedError is 5 and StartSessionFailed is 10.
    /// Codes from 100 up sit apart from the lower ones.
    /// </summary>
    public enum EnumNetworkStartResult
    {
        Success = 0,

        ConnectToLobbyFailed = 1,

        AuthFailure = 2,

        PhotonShutdown = 3,

        UnexpectedNetworkShutdown = 4,

        StartSessionFailed = 10,

        UnexpectedError = 5,

        NoInternet = 100,
        
        NoRoomsFound = 101,
        
        ConnectionTimeout = 102,
        
        ServerRefused = 103,
        
        ServerFull = 104,
    }

    public enum EnumHostingProvider
    {
        None,
        Local,
        Playfab,
        Gameye,
    }

    public enum AllocationTickOperationEnum
    {
        NothingToOperate = 0,
        Allocation = 1,
        Deallocation = 2,
    }

    public enum EnumBlockchainTokenType
    {
        Token = 0,
        SFT = 1,
        NFT = 2,
    }

    /// <summary>
    /// All is 0, which is also the default for an unset platform.
    /// </summary>
    public enum EnumPlatform
    {
        All = 0,
        Pc = 1,
        Mobile = 2,
        IOs = 3,
        Android = 4,
    }
}
