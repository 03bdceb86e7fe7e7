/*
 * Applies the player-facing rules of timed events: arenas, battle passes, game-mode shard events,
 * daily video and daily login rewards, weapon forging, character borrowing, challenge and mission
 * events. Most public methods read the event calendar and setup values from IGameDataService,
 * check that the event has the expected type, is enabled and is running at the current UTC time,
 * then load or create the per-account row through the shared GameContext. Grants, charges and
 * burns go through StoreService.ManageUserResources. In most methods the account row is changed
 * and SaveChangesAsync called only after that call succeeds, so a failed store step returns its
 * error code without this method saving any progress. Several getters add new rows to the context
 * without saving them, which leaves writing them to a later SaveChangesAsync on the same context.
 */
using WelsaLor.Data;
using WelsaLor.Data.Entities;
using WelsaLor.Services;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.GameData;
using Common.Dto.SessionInfo;
using Common.Dto.Store;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PlayFab;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using VerkoSdk;
using VerkoSdk.ApiModels.GameEconomy.FiatPurchaseRequest;
using VerkoSdk.ApiModels.GameEconomy.FiatTransaction;

namespace Common.Services
{
    /// <summary>
    /// Holds no state of its own beyond the injected services. Per-account progress lives in
    /// GameContext rows keyed by account id and event id. Every change made during one call goes
    /// through that single context, so any SaveChangesAsync also writes whatever an earlier step of
    /// the same request added or edited.
    /// </summary>
    public class GameEventService : IGameEventService
    {
        /// <summary>
        /// Tracks the entity rows returned by the helper getters in this class; rows they add or
        /// edit stay pending here until the next SaveChangesAsync.
        /// </summary>
        private readonly GameContext dbContext;
        private readonly ILogger<CharacterService> logger;
        /// <summary>
        /// Source of the event calendar, the per-event setup values and the reward and mission
        /// tables; every event rule here is driven by string StatType keys read from it.
        /// </summary>
        private readonly IGameDataService gameDataService;
        /// <summary>
        /// Performs every grant, charge and burn in this class; its error code and message
        /// parameters are passed back to the caller unchanged.
        /// </summary>
        private readonly StoreService storeService;
        /// <summary>
        /// Used only in ConvertBattlePassItem, to read the account's BattlePassToken stack.
        /// </summary>
        private readonly GameInventoryService gameInventoryService;
        /// <summary>
        /// Used only in SendBattlePassNotClaimedRewardMessage, to mail unclaimed battle pass
        /// rewards.
        /// </summary>
        private readonly InboxService inboxService;
        /// <summary>
        /// Supplies the per-account mission and challenge rows and the list of today's battle pass
        /// daily missions.
        /// </summary>
        private readonly MissionService missionService;

        public GameEventService(GameContext dbContext,
            ILogger<CharacterService> logger,
            IGameDataService gameDataService, 
            StoreService storeService,
            GameInventoryService gameInventoryService, 
            InboxService inboxService, 
            MissionService missionService)
        {
            this.dbContext = dbContext;
            this.logger = logger;
            this.gameDataService = gameDataService;
            this.storeService = storeService;
            this.gameInventoryService = gameInventoryService;
            this.inboxService = inboxService;
            this.missionService = missionService;
        }
        #region EventGeneral

        /// <summary>
        /// Filters the full calendar from gameDataService in memory. The running check uses the
        /// current UTC time, so the same call can return different sets on either side of an
        /// event's start or end.
        /// </summary>
        public async Task<List<EventCalendar>> GetActualEventsByType(string type)
        {
            var events = await gameDataService.GetEvents();
            return events.Where(x => x.EventType == type && x.IsEnabled && x.IsRunning(DateTime.UtcNow)).ToList();
        }

        /// <summary>
        /// Returns only ids, across every event type, of the enabled events that are running now.
        /// </summary>
        public async Task<List<string>> GetActualEventIds()
        {
            var events = await gameDataService.GetEvents();
            return events.Where(x => x.IsEnabled && x.IsRunning(DateTime.UtcNow)).Select(x => x.EventID).ToList();
        }

        #endregion
        #region GameModeEvent

        /// <summary>
        /// Reads the quantity of the account's CareerPoints inventory row. When no such row exists,
        /// FirstOrDefaultAsync yields 0, which still unlocks daily login events whose MinCareerXP
        /// is 0 or less.
        /// </summary>
        private async Task<decimal> GetCareerPoints(string userId)
        {
            return await dbContext.AccountItems
                .Where(x => x.AccountId == userId && x.ItemId == "CareerPoints")
                .Select(x => x.Quantity)
                .FirstOrDefaultAsync();
        }

        #region Arena

        /// <summary>
        /// Returns every stored battle of the given arenas, whatever its date or character. EF Core
        /// turns the id list into an SQL IN filter, and an empty arena list yields an empty result.
        /// </summary>
        public async Task<List<ArenaBattleCloudData>> GetArenaBattlesForLogin(List<ArenaCloudData> arenas)
        {
            var arenaIds = arenas.Select(x => x.Id);
            return await dbContext.ArenaBattles
                .Where(x=> arenaIds.Contains(x.ArenaId))
                .Select(x => x.CreateArenaBattleCloudData())
                .ToListAsync();
        }

        /// <summary>
        /// Narrower than GetArenaBattlesForLogin: it returns only battles in this account's arenas,
        /// fought by the listed characters and dated on the current UTC calendar day. The set
        /// therefore empties at UTC midnight, not at local midnight.
        /// </summary>
        public async Task<List<ArenaBattleCloudData>> GetArenaCharacterBattlesForLogin(string accountId, List<VerkoSdk.VerkoClient.NFTCharacterData> characters)
        {
            var date = DateOnly.FromDateTime(DateTime.UtcNow);
            var characterIds = characters.Select(x => x.Id);
            return await dbContext.ArenaBattles
                .Include(x => x.Arena)
                .Where(x => x.Arena.AccountId == accountId && characterIds.Contains(x.CharacterId) && x.Date == date)
                .Select(x => x.CreateArenaBattleCloudData())
                .ToListAsync();
        }

        /// <summary>
        /// Builds one ArenaCloudData per running arena and awaits them one at a time, because all
        /// of them use the single DbContext, which does not allow concurrent operations.
        /// </summary>
        public async Task<List<ArenaCloudData>> GetActualArenaCloudDatas(string accountId)
        {
            var events = await GetActualArenaIDs();
            if (events == null)
            {
                return null;
            }

            var ret = new List<ArenaCloudData>();
            foreach (var data in events)
            {
                ret.Add(await GetArenaCloudData(accountId, data.EventID));
            }

            return ret;
        }

        /// <summary>
        /// Returns the stored arena of this account and event, or a fresh one from
        /// AccountArena.CreateArena. A fresh row is only added to the context here; it is written
        /// by whatever SaveChangesAsync runs next on this context.
        /// </summary>
        public async Task<ArenaCloudData> GetArenaCloudData(string accountId, string eventId)
        {
            var arena = await dbContext.AccountArenas.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);
            if (arena == null)
            {
                arena = AccountArena.CreateArena(accountId, eventId);
                dbContext.AccountArenas.Add(arena);
            }

            return arena.CreateArenaCloudData();
        }
        /// <summary>
        /// Same filter as GetActualEventsByType with "ArenaRoyale", with the time read once before
        /// the query.
        /// </summary>
        public async Task<List<EventCalendar>> GetActualArenaIDs()
        {
            var serverTime = DateTime.UtcNow;

            var events = await gameDataService.GetEvents();
            return events.Where(x => x.IsRunning(serverTime) && x.EventType == "ArenaRoyale" && x.IsEnabled).ToList();
        }

        /// <summary>
        /// Sorts by EndTime descending before filtering, so the first enabled ArenaRoyale event
        /// that has ended is the one that ended most recently; null when none has ended.
        /// </summary>
        public async Task<EventCalendar> GetLastArenaID()
        {
            var serverTime = DateTime.UtcNow;

            var events = await gameDataService.GetEvents();
            return events
                .OrderByDescending(x => x.EndTime)
                .Where(x => x.EventType == "ArenaRoyale" && x.IsEnabled && x.IsEnded(serverTime))
                .FirstOrDefault();
        }

        /// <summary>
        /// Uses whole calendar days instead of IsRunning and does not check IsEnabled. An event
        /// counts from midnight of its start day until midnight after its end day. For example, an
        /// event ending at 14:00 stays in the list until 00:00 of the next day, because
        /// EndTime.Date plus one day is that midnight.
        /// </summary>
        public async Task<List<EventCalendar>> GetArenaIDsForToday()
        {
            var serverTime = DateTime.UtcNow;

            var events = await gameDataService.GetEvents();
            return events.Where(x => x.EventType == "ArenaRoyale" && x.StartTime.Date < serverTime && x.EndTime.Value.Date.AddDays(1) > serverTime).ToList();
        }

        /// <summary>
        /// Looks up by id among enabled ArenaRoyale events without checking the time window, so
        /// ended or future arenas are still returned.
        /// </summary>
        public async Task<EventCalendar?> GetArena(string eventID)
        {
            var events = await gameDataService.GetEvents();
            return events.FirstOrDefault(x => x.EventID == eventID && x.EventType == "ArenaRoyale" && x.IsEnabled);
        }

        #endregion
        #endregion
        #region BattlePass

        /// <summary>
        /// Returns null, not an empty list, when no battle pass is running. Each running event
        /// yields the account's pass, which GetUserBattlePass creates and saves if it is missing.
        /// </summary>
        public async Task<List<BattlePassCloudData>> GetActualBattlePassCloudDatas(string accountId)
        {
            var events = await GetActualBattlePassEvents();
            if (events == null || events.Count == 0)
            {
                return null;
            }
            var ret = new List<BattlePassCloudData>();
            foreach (var data in events)
            {
                var userData = await GetUserBattlePass(accountId, data.EventID);
                ret.Add(userData.CreateCloudData());
            }
            return ret;
        }

        public async Task<List<EventCalendar>> GetActualBattlePassEvents()
        {
            var events = await gameDataService.GetEvents();
            return events.Where(x => x.IsRunning(DateTime.UtcNow) && x.EventType == "BattlePass" && x.IsEnabled).ToList();
        }

        /// <summary>
        /// Creates the row on first access and saves it at once, so later queries in the same
        /// request find it. That save also writes any other pending changes on the context. The
        /// energy cap of a new pass comes from the event_battlepass_token_energy_max setup, and
        /// int.Parse throws on a non-numeric value.
        /// </summary>
        public async Task<BattlePass?> GetUserBattlePass(string accountId, string eventID)
        {
            var battlePass = await dbContext.BattlePass.Include(x=>x.Account).FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventID);
            if (battlePass == null)
            {
                var setup = await gameDataService.GetEventSetup(eventID, "event_battlepass_token_energy_max");
                battlePass = BattlePass.Create(accountId, eventID, int.Parse(setup.StatValue));
                dbContext.BattlePass.Add(battlePass);
                await dbContext.SaveChangesAsync();
            }

            return battlePass;
        }

        /// <summary>
        /// Scans running battle passes in calendar order and returns the first whose
        /// event_battlepass_isMainEvent setup reads "true" in any letter case. Events without that
        /// setup are skipped, and null means no running pass is flagged as main.
        /// </summary>
        public async Task<EventCalendar?> GetMainBattlePassEvent()
        {
            var actualEvents = await GetActualBattlePassEvents();
            foreach (var eventData in actualEvents)
            {
                var setup = await gameDataService.GetEventSetup(eventData.EventID, "event_battlepass_isMainEvent");
                if (setup == null)
                {
                    continue;
                }

                if (setup.StatValue.ToLower() == "true")
                {
                    return eventData;
                }
            }

            return null;
        }

        /// <summary>
        /// Lists ended, enabled battle passes; SendBattlePassNotClaimedRewardMessage uses it to
        /// find passes whose unclaimed rewards must be mailed.
        /// </summary>
        public async Task<List<EventCalendar>?> GetEndedBattlePassEvents()
        {
            var events = await gameDataService.GetEvents();
            return events.Where(x => x.IsEnded(DateTime.UtcNow) && x.EventType == "BattlePass" && x.IsEnabled).ToList();
        }

        /// <summary>
        /// Yields 1 unless a main battle pass exists and the account's pass on it carries the
        /// FLAG_OLD_2 premium flag. In that case the event_battlepass_paid_extraShards value is
        /// used, parsed with the invariant culture, so "1.5" means 1.5 on any server locale. A
        /// missing or unparsable value also falls back to 1. Looking up the pass creates it if it
        /// is missing.
        /// </summary>
        public async Task<decimal> GetActualBattlePassShardMultiplier(string accountId)
        {
            var battlePassEvent = await GetMainBattlePassEvent();
            if (battlePassEvent == null)
            {
                return 1;
            }

            var userBp = await GetUserBattlePass(accountId, battlePassEvent.EventID);
            if (userBp == null || !userBp.IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_2))
            {
                return 1;
            }

            var setup = await gameDataService.GetEventSetup(battlePassEvent.EventID, "event_battlepass_paid_extraShards");
            if(setup!=null && decimal.TryParse(setup.StatValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal res))
            {
                return res;
            }

            return 1;
        }

        /// <summary>
        /// The order of the checks decides which error is returned: event existence and type,
        /// running window, reward pool setup, the pool row for this tier and pass type, access to
        /// that pass type, tokens, then duplicates. A tier becomes collectable once TokenCollected
        /// equals its TotalTokens; for example, 300 tokens against a 300-token tier passes.
        /// </summary>
        public async Task<CollectBattlePassTierResponse> CollectBattlePassTier(string userId, string eventID, string tierID,string passType)
        {
            var serverTime = DateTime.UtcNow;

            var eventData = await gameDataService.GetEventById(eventID);
            if (eventData == null || eventData.EventType != "BattlePass" || !eventData.IsEnabled)
            {
                return new()
                {
                    ErrorCode = "SR_EventNotFound",
                };
            }

            if (!eventData.IsRunning(serverTime))
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassExpired",
                };
            }

            var battlePassPools = await gameDataService.GetBattlePassPools();

            var eventSetup = await gameDataService.GetEventSetup(eventID, "event_battlepass_rewardPoolID");
            if (eventSetup == null)
            {
                return new()
                {
                    ErrorCode = "SR_GameDataMissingError",
                };
            }

            var battlePassPool = battlePassPools.FirstOrDefault(x => x.PoolID == eventSetup.StatValue && x.TierID == tierID && x.PassType == passType);
            if (battlePassPool == null)
            {
                return new()
                {
                    ErrorCode = "SR_GameDataMissingError",
                };
            }

            var battlePass = await GetUserBattlePass(userId, eventID);
            if (!battlePass.IsPassTypeAvailable(passType))
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassNotPremium",
                };
            }

            if (battlePassPool.TotalTokens > battlePass.TokenCollected)
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassNotEnoughTokensToCollect",
                };
            }

            // Collected tiers are stored per pass type as one comma-separated string.
            // RemoveEmptyEntries turns an empty string into an empty list, and a new id is
            // appended, so "T1,T3" plus T5 becomes "T1,T3,T5".
            var tiers = battlePass.GetCollectedTiers(passType);
            var tierIDs = new List<string>(tiers.Split(',', StringSplitOptions.RemoveEmptyEntries));
            // Find returns null when the id is absent, so a non-empty result means this tier was
            // already collected on this pass type.
            if (!String.IsNullOrEmpty(tierIDs.Find(x => x == tierID)))
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassAlreadyCollected",
                };
            }
            tierIDs.Add(tierID);
            tiers = string.Join(',', tierIDs);

            // Only the tracked entity changes here; the change reaches the database through the
            // SaveChangesAsync that follows a successful store call.
            battlePass.SetCollectedTiers(passType,tiers);

            var item = new AccountTransactionParams(eventID,tierID,passType);
            var store = new StoreServiceDto(userId, null, "Collect battlepass tier: " + tierID, EnumTransactionType.BattlePassTierCollect, EnumPlatform.All, item, false);
            // The tier's rewards are granted by rolling the pool row's RewardPoolID once.
            store.RewardPools.Add(new StoreServiceDto.RewardPool(battlePassPool.RewardPoolID, 1));
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                return new()
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            await dbContext.SaveChangesAsync();
            return new()
            {
                BattlePass = battlePass.CreateCloudData(),
                InventoryChanges = storeResult.Data,
            };
        }

        /// <summary>
        /// The bonus reward opens only after the highest Free-track tier is reached. Tokens above
        /// that threshold form a reserve. Each claim spends
        /// event_battlepass_bonusRewardTokenRequired of them, and the total spent is tracked in
        /// ExtraTokenUsed.
        /// </summary>
        public async Task<CollectBattlePassTierResponse> CollectBattlePassExtraReward(string userId, string eventID)
        {
            var serverTime = DateTime.UtcNow;

            var eventData = await gameDataService.GetEventById(eventID);
            if (eventData == null || eventData.EventType != "BattlePass" || !eventData.IsEnabled)
            {
                return new()
                {
                    ErrorCode = "SR_EventNotFound",
                };
            }

            if (!eventData.IsRunning(serverTime))
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassExpired",
                };
            }
            var passType = "Free";

            var battlePassPools = await gameDataService.GetBattlePassPools();

            var eventSetups = await gameDataService.GetEventSetups(eventData.EventID);
            var eventSetup = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_rewardPoolID");
            var eventSetupBonusRewardId = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_bonusRewardID");
            var eventSetupBonusRewardTokenRequired = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_bonusRewardTokenRequired");
            if (eventSetup == null  || eventSetupBonusRewardId == null || eventSetupBonusRewardTokenRequired==null)
            {
                return new()
                {
                    ErrorCode = "SR_GameDataMissingError",
                };
            }

            var battlePassPool = battlePassPools.Where(x => x.PoolID == eventSetup.StatValue && x.PassType== passType).ToList();
            if (battlePassPool == null)
            {
                return new()
                {
                    ErrorCode = "SR_GameDataMissingError",
                };
            }
            // The largest TotalTokens on the Free track is the last tier's threshold, which acts
            // as the zero point for counting bonus tokens.
            var battlePassPoolMaxToken = battlePassPool.Max(x => x.TotalTokens);

            var battlePass = await GetUserBattlePass(userId, eventID);

            if (battlePassPoolMaxToken > battlePass.TokenCollected)
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassNotEnoughTokensToCollect",
                };
            }
            var requiredToken = 0;
            // A token requirement that cannot be parsed is reported with the not-enough-tokens
            // code, not as a data error.
            if(!int.TryParse(eventSetupBonusRewardTokenRequired.StatValue, out requiredToken))
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassNotEnoughTokensToCollect",
                };
            }
            // Spare tokens are those above the last tier that have not yet been spent on bonuses.
            // Example: last tier 1000, collected 1500, used 200 and required 250 gives 1500 - 1000
            // - 200 = 300, which is enough; ExtraTokenUsed becomes 450 after the grant.
            if (battlePass.TokenCollected - battlePassPoolMaxToken- battlePass.ExtraTokenUsed < requiredToken)
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassNotEnoughTokensToCollect",
                };
            }

            var item = new AccountTransactionParams(eventID);
            var store = new StoreServiceDto(userId, null, "Extra battlepass reward", EnumTransactionType.ExtraBattlePassReward, EnumPlatform.All, item, false);
            // Exactly one bonus item is granted, named directly by the setup rather than rolled
            // from a reward pool.
            store.ToReward.Items.Add(new GameItemsDto()
            {
                amount = 1,
                item_name = eventSetupBonusRewardId.StatValue,
            });
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                return new()
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }
            // Spent only after the store grant succeeds, so a failed grant leaves the spare token
            // count unchanged.
            battlePass.ExtraTokenUsed += requiredToken;

            await dbContext.SaveChangesAsync();

            return new()
            {
                InventoryChanges = storeResult.Data,
                BattlePass = battlePass.CreateCloudData(),
            };
        }

        /// <summary>
        /// Buys the jump from tier args.TierID to the next Free-track threshold by setting
        /// TokenCollected to that threshold. The platform value must parse to EnumPlatform,
        /// ignoring case, and it is passed to the store as the platform of the charge.
        /// </summary>
        public async Task<SkipBattlePassTierResponse> SkipBattlePassTier(string userId, SkipBattlePassTierRequest args)
        {
            if (!Enum.TryParse(args.Platform, true,out EnumPlatform enumPlatform))
            {
                return new()
                {
                    ErrorCode = "SR_PlatformXHeaderMissing",
                };
            }

            var serverTime = DateTime.UtcNow;

            var eventData = await gameDataService.GetEventById(args.EventID);
            if (eventData == null || eventData.EventType != "BattlePass" || !eventData.IsEnabled)
            {
                return new()
                {
                    ErrorCode = "SR_EventNotFound",
                };
            }

            if (!eventData.IsRunning(serverTime))
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassExpired",
                };
            }

            var  passType = "Free";
            var battlePassPools = await gameDataService.GetBattlePassPools();
            var eventSetups = await gameDataService.GetEventSetups(eventData.EventID);
            var eventSetupRewardPoolID = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_rewardPoolID");
            var eventSetupSkipTierPriceID = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_tierSkipPriceID");
            if (eventSetupRewardPoolID == null || eventSetupSkipTierPriceID == null)
            {
                return new()
                {
                    ErrorCode = "SR_GameDataMissingError",
                };
            }
            var battlePassPool = battlePassPools.FirstOrDefault(x => x.PoolID == eventSetupRewardPoolID.StatValue && x.TierID == args.TierID && x.PassType == passType);
            if (battlePassPool == null)
            {
                return new()
                {
                    ErrorCode = "SR_GameDataMissingError",
                };
            }
            //Find next pool.
            var nextBattlePassPool = battlePassPools.FirstOrDefault(x => x.PoolID == eventSetupRewardPoolID.StatValue && x.TotalTokens > battlePassPool.TotalTokens && x.PassType== passType);
            // The next pool is the first entry, in the order GetBattlePassPools returns, with a
            // higher TotalTokens in the same pool id on the Free track. With no such entry the
            // current tier is the last one, and the skip is refused as a data error.
            if (nextBattlePassPool == null)
            {
                return new()
                {
                    ErrorCode = "SR_GameDataMissingError",
                };
            }
            var battlePass = await GetUserBattlePass(userId, args.EventID);
            // A skip needs the current tier reached and the next one not yet passed. Example with
            // current 300 and next 400: 350 tokens passes both checks and becomes 400; exactly 400
            // also passes and stays 400; 450 is refused as already owned.
            if (battlePass.TokenCollected < battlePassPool.TotalTokens)
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassNotEnoughTokensToCollect"
                };
            }
            if (nextBattlePassPool.TotalTokens < battlePass.TokenCollected)
            {
                return new()
                {
                    ErrorCode = "SR_BattlePassTierAlreadyOwned"
                };
            }

            var item = new AccountTransactionParams(args.EventID,args.TierID);
            var store = new StoreServiceDto(userId, null, "Skip battlepass tier " + args.TierID, EnumTransactionType.BattlePassSkipTier, enumPlatform, item, false);
            // The price is the event_battlepass_tierSkipPriceID pool, charged once on the
            // requested platform.
            store.PricePools.Add(new StoreServiceDto.PricePool(eventSetupSkipTierPriceID.StatValue, 1));
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                return new()
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            // Sets tokens to the next threshold rather than adding to them, so tokens already
            // earned toward that threshold are not stacked on top.
            battlePass.TokenCollected = nextBattlePassPool.TotalTokens;

            await dbContext.SaveChangesAsync();

            // Returns only the items delta, while the other battle pass methods return the full
            // InventoryChanges.
            return new()
            {
                BattlePass = battlePass.CreateCloudData(),
                InventoryDelta = storeResult.Data.ItemsDelta,
            };
        }

        /// <summary>
        /// Purchase path keyed by a numeric BuyType. It checks the event, the account row and that
        /// IsPremiumPassOld is not already true. It then runs the price check against the client's
        /// args.Price before the store charge, and records LastPremiumBattlePassId on the account.
        /// </summary>
        public async Task<BuyBattlePassPremiumResponse> BuyBattlePassPremium(string userId, BuyBattlePassPremiumRequest args, EnumPlatform enumPlatform, string userIp)
        {
            var result = new BuyBattlePassPremiumResponse();

            var serverTime = DateTime.UtcNow;

            var eventData = await gameDataService.GetEventById(args.EventID);
            if (eventData == null || eventData.EventType != "BattlePass" || !eventData.IsEnabled)
            {
                result.ErrorCode = "SR_EventNotFound";
                return result;
            }

            if (!eventData.IsRunning(serverTime))
            {
                result.ErrorCode = "SR_BattlePassExpired";
                return result;
            }

            var accData = await dbContext.PlayerAccounts.FirstOrDefaultAsync(x=>x.AccountId == userId);
            if(accData == null)
            {
                result.ErrorCode = "SR_AccountNotFound";
                return result;
            }

            var battlePass = await GetUserBattlePass(userId, args.EventID);
            if (battlePass.IsPremiumPassOld())
            {
                result.ErrorCode = "SR_BattlePassAlreadyPremium";
                return result;
            }

            var eventSetups = await gameDataService.GetEventSetups(eventData.EventID);
            var eventSetupPremiumPrice = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_purchasePriceID1");
            var eventSetupPaidPremiumPrice = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_purchasePriceID2");
            // BuyType 1 uses the event_battlepass_purchasePriceID1 price and any other value uses
            // ID2. A missing setup leaves price null, which is passed on to
            // ManageStoreServicePrice as it is.
            var price = args.BuyType == 1 ? eventSetupPremiumPrice?.StatValue : eventSetupPaidPremiumPrice?.StatValue;

            var item = new AccountTransactionParams(args.EventID);
            var store = new StoreServiceDto(userId, null, $"Buy battle pass paid version ({args.BuyType})", EnumTransactionType.BuyBattlePassPaid, enumPlatform, item, false);
            // Called with the same store object, the client's claimed price, the chosen price id
            // and the user's IP, before ManageUserResources. A failure here ends the purchase
            // before ManageUserResources runs.
            var storePriceResult = await storeService.ManageStoreServicePrice(store, args.Price, price, enumPlatform, userIp);
            if (storePriceResult.IsError())
            {
                result.ErrorCode = storePriceResult.ErrorCode;
                result.MessageParameters = storePriceResult.MessageParameters;
                return result;
            }
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                result.ErrorCode = storeResult.ErrorCode;
                result.MessageParameters = storeResult.MessageParameters;
                return result;
            }
            result.InventoryChanges = storeResult.Data;

            accData.LastPremiumBattlePassId = eventData.EventID;
            // BuyType 2 sets FLAG_OLD_1 as type 1 does, plus FLAG_OLD_2, which is the flag
            // GetActualBattlePassShardMultiplier requires for extra shards.
            if (args.BuyType == 1)
            {
                battlePass.SetPremium(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_1);
            }
            else if (args.BuyType == 2)
            {
                battlePass.SetPremium(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_1);
                battlePass.SetPremium(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_2);
            }

            await dbContext.SaveChangesAsync();

            result.BattlePass = battlePass.CreateCloudData();
            return result;
        }

        /// <summary>
        /// Purchase path keyed by pass type name, which sets the V2 flags. It refuses only when
        /// IsPassTypeAvailable already reports the requested type. Otherwise it follows the same
        /// price check, charge and account update as BuyBattlePassPremium.
        /// </summary>
        public async Task<BuyBattlePassPremiumResponse> BuyBattlePassPremiumByType(string userId, BuyBattlePassPremiumByTypeRequest args, EnumPlatform enumPlatform, string userIp)
        {
            var result = new BuyBattlePassPremiumResponse();

            var serverTime = DateTime.UtcNow;

            var eventData = await gameDataService.GetEventById(args.EventID);
            if (eventData == null || eventData.EventType != "BattlePass" || !eventData.IsEnabled)
            {
                result.ErrorCode = "SR_EventNotFound";
                return result;
            }

            if (!eventData.IsRunning(serverTime))
            {
                result.ErrorCode = "SR_BattlePassExpired";
                return result;
            }

            var accData = await dbContext.PlayerAccounts.FirstOrDefaultAsync(x => x.AccountId == userId);
            if (accData == null)
            {
                result.ErrorCode = "SR_AccountNotFound";
                return result;
            }

            var battlePass = await GetUserBattlePass(userId, args.EventID);
            if (battlePass.IsPassTypeAvailable(args.PassType))
            {
                result.ErrorCode = "SR_BattlePassAlreadyPremium";
                return result;
            }

            var eventSetups = await gameDataService.GetEventSetups(eventData.EventID);
            var eventSetupPremiumPrice = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_purchasePriceID1");
            var eventSetupPaidPremiumPrice = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_purchasePriceID2");
            // "Paid" uses the ID1 price and any other pass type uses ID2.
            var price = args.PassType == "Paid" ? eventSetupPremiumPrice?.StatValue : eventSetupPaidPremiumPrice?.StatValue;

            var item = new AccountTransactionParams(args.EventID);
            var store = new StoreServiceDto(userId, null, "Buy battle pass paid version (" + args.PassType + ")", EnumTransactionType.BuyBattlePassPaid, enumPlatform, item, false);
            var storePriceResult = await storeService.ManageStoreServicePrice(store, args.Price, price, enumPlatform, userIp);
            if (storePriceResult.IsError())
            {
                result.ErrorCode = storePriceResult.ErrorCode;
                result.MessageParameters = storePriceResult.MessageParameters;
                return result;
            }
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                result.ErrorCode = storeResult.ErrorCode;
                result.MessageParameters = storeResult.MessageParameters;
                return result;
            }
            result.InventoryChanges = storeResult.Data;

            accData.LastPremiumBattlePassId = eventData.EventID;
            // "Paid" sets V2_1 and "Premium" sets V2_2, one flag each, unlike BuyType 2 in the
            // numeric-type method, which sets two.
            if (args.PassType== "Paid")
            {
                battlePass.SetPremium(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_V2_1);
            }
            else if (args.PassType == "Premium")
            {
                battlePass.SetPremium(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_V2_2);
            }

            await dbContext.SaveChangesAsync();

            result.BattlePass = battlePass.CreateCloudData();
            return result;
        }

        /// <summary>
        /// Moves the whole BattlePassToken stack from inventory into the main battle pass. The
        /// items are burned through the store, then the same quantity is added to TokenCollected.
        /// Any error from GetUserItem is returned as it is.
        /// </summary>
        public async Task<ConvertBattlePassItemResponse> ConvertBattlePassItem(string accountId)
        {
            var item = await gameInventoryService.GetUserItem(accountId, "BattlePassToken");
            if (item.IsError())
            {
                return new()
                {
                    ErrorCode = item.ErrorCode,
                    MessageParameters = item.MessageParameters
                };
            }

            var mainEvent = await GetMainBattlePassEvent();
            if(mainEvent == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            var battlePass = await GetUserBattlePass(accountId, mainEvent.EventID);
            if (battlePass == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            var transactionParams = new AccountTransactionParams(battlePass.EventId);
            var store = new StoreServiceDto(accountId, null, "Convert BattlePass token reward", EnumTransactionType.BurnBattlePassToken, EnumPlatform.All, transactionParams, false);
            store.ToBurn.Items.Add(new GameItemsDto()
            {
                amount = item.Data.Quantity,
                item_name = item.Data.Name,
            });
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                return new()
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            // The decimal quantity is cast to int, which drops any fractional part before it is
            // added.
            battlePass.TokenCollected+= (int)item.Data.Quantity;
            await dbContext.SaveChangesAsync();

            return new()
            {
                BattlePassCloudData = battlePass.CreateCloudData(),
                InventoryChanges = storeResult.Data,
            };
        }

        /// <summary>
        /// Batch job that mails, once per ended battle pass row, the tiers the player reached but
        /// never collected, plus any unspent bonus rewards. Rows are picked by RewardMessageSent
        /// being false, and setting that flag is what stops a pass from being mailed again on later
        /// runs.
        /// </summary>
        public async Task SendBattlePassNotClaimedRewardMessage()
        {
            var battlePassPools = await gameDataService.GetBattlePassPools();
            //EventId,EventData
            var expiredBattlePassEvents = (await GetEndedBattlePassEvents()).ToDictionary(x => x.EventID);
            // Keys only; EF Core turns Contains on this sequence into an IN filter in the query
            // below.
            var expiredBattlePassEventsIds = expiredBattlePassEvents.Select(x => x.Key);

            
            var passTypes = new List<string>() { "Free", "Paid", "Premium" };

            var dbBattlePassList = await dbContext.BattlePass
                .Where(x => !x.RewardMessageSent && expiredBattlePassEventsIds.Contains(x.EventId))
                .ToListAsync();

            if (dbBattlePassList.Count == 0)
                return;
            foreach (var dbBattlePass in dbBattlePassList)
            {
                // The flag is set on the tracked row first. It is written by the SaveChangesAsync
                // after the message, which also writes any earlier flagged rows that have not been
                // saved yet.
                dbBattlePass.RewardMessageSent = true;
                if (expiredBattlePassEvents.TryGetValue(dbBattlePass.EventId, out var eventData))
                {
                    var eventSetups = await gameDataService.GetEventSetups(eventData.EventID);
                    var eventSetup = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_rewardPoolID");
                    if (eventSetup != null)
                    {
                        var currentTier = 0;
                        var rewardList = new List<BattlePassPool>();
                        var baseMaxToken = 0;
                        // currentTier and baseMaxToken are overwritten for each available pass
                        // type, in the order Free, Paid, Premium. The values sent are therefore
                        // those of the last available type that had matching pools, while
                        // rewardList gathers the uncollected tiers of all available types.
                        foreach (var passType in passTypes)
                        {
                            if (dbBattlePass.IsPassTypeAvailable(passType))
                            {
                                var tiers = dbBattlePass.GetCollectedTiers(passType);
                                var tierIDs = new List<string>(tiers.Split(',', StringSplitOptions.RemoveEmptyEntries));
                                
                                // Find missing tiers
                                var missingReward = battlePassPools.Where(x => x.PoolID == eventSetup.StatValue && x.PassType == passType && x.TotalTokens <= dbBattlePass.TokenCollected).ToList();
                                // The bonus counts from the pass's last tier, whether or not the player reached it.
                                baseMaxToken = battlePassPools.Where(x => x.PoolID == eventSetup.StatValue && x.PassType == passType).Select(x => x.TotalTokens).DefaultIfEmpty(baseMaxToken).Max();
                                // currentTier counts reached tiers before the collected ones are
                                // removed. For example, 5 tiers at or below TokenCollected with 3
                                // already collected gives currentTier 5 and 2 mailed rewards.
                                if (missingReward!=null && missingReward.Count>0)
                                {
                                    currentTier = missingReward.Count;

                                    missingReward = missingReward.Where(x=> !(tierIDs.Contains(x.TierID))).ToList();
                                    if (missingReward != null && missingReward.Count>0)
                                    {
                                        rewardList.AddRange(missingReward);
                                    }
                                }
                            }
                        }

                        var eventSetupBonusRewardId = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_bonusRewardID");
                        var eventSetupBonusRewardTokenRequired = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_battlepass_bonusRewardTokenRequired");
                        List<GameItemsDto> extraRewards = new List<GameItemsDto>();
                        // Bonus rewards count only when the last tier's threshold was reached and
                        // the requirement parses to a positive number, which also keeps the
                        // division below from dividing by zero.
                        if (eventSetupBonusRewardId!=null && eventSetupBonusRewardTokenRequired!=null && baseMaxToken <= dbBattlePass.TokenCollected)
                        {
                            if (int.TryParse(eventSetupBonusRewardTokenRequired.StatValue, out int bonusRequired) && bonusRequired > 0)
                            {
                                // Integer division rounds down to whole bonus items. For example,
                                // 1500 collected, threshold 1000, 200 already used and 100 per
                                // bonus gives (1500 - 1000 - 200) / 100 = 3 items.
                                var extraAmount = (dbBattlePass.TokenCollected - baseMaxToken - dbBattlePass.ExtraTokenUsed) / bonusRequired;
                                if (extraAmount > 0)
                                {
                                    extraRewards.Add(new GameItemsDto()
                                    {
                                        amount = extraAmount,
                                        item_name = eventSetupBonusRewardId.StatValue
                                    });
                                }

                            }
                        }

                        // The message carries the reached tier count, the old-style premium check,
                        // the missed tier rewards and the bonus items.
                        await inboxService.SendBattlePassEndedMessage(dbBattlePass.AccountId, eventData, currentTier, dbBattlePass.IsPremiumPassOld(), rewardList, extraRewards);

                        // Saved after each pass, so if a later pass throws, the accounts already
                        // mailed stay flagged and are not mailed again on the next run.
                        await dbContext.SaveChangesAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the Free-track threshold. It returns false when the event has no reward pool
        /// setup, but true when the tier id is not in the pool, so unknown tiers count as reached.
        /// Calling it also creates and saves the account's pass if it is missing.
        /// </summary>
        public async Task<bool> IsBattlePassTierReached(string accountId,string eventId,string tierId)
        {
            var eventSetup = await gameDataService.GetEventSetup(eventId, "event_battlepass_rewardPoolID");
            if (eventSetup == null)
            {
                return false;
            }

            var battlePassPools = await gameDataService.GetBattlePassPools();
            var tier = battlePassPools.FirstOrDefault(x => x.PoolID == eventSetup.StatValue && x.TierID == tierId && x.PassType == "Free");
            if (tier == null)
            {
                return true;
            }

            var battlePass = await GetUserBattlePass(accountId, eventId);
            var tokenCollected = 0;
            if (battlePass != null)
            {
                tokenCollected = battlePass.TokenCollected;
            }

            if (tier.TotalTokens>tokenCollected) 
            { 
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every refusal before the store call returns the same SR_DataOrServiceError code: unknown
        /// event, a mission not in today's list, missing mission data, an incomplete score or a
        /// reward already taken. GetOrCreateBattlePassDailyMissionEvent supplies the account's row
        /// for the current UTC time, which holds the score and the rewarded flag.
        /// </summary>
        public async Task<CollectBattlePassDailyMissionRewardResponse> CollectBattlePassDailyMissionReward(string accountId, CollectBattlePassDailyMissionRewardRequest request)
        {
            var missions = await missionService.GetBattlePassDailyMissions();
            if (missions == null)
            {
                return new CollectBattlePassDailyMissionRewardResponse()
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }
            var currentDailyMission = missions.FirstOrDefault(x => x.EventId == request.EventId);
            if (currentDailyMission == null || !currentDailyMission.MissionIds.Contains(request.MissionId))
            {
                return new CollectBattlePassDailyMissionRewardResponse()
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            var missionDatas = await gameDataService.GetMissionDatas();
            var missionData = missionDatas.FirstOrDefault(x => x.MissionID == request.MissionId);
            if (missionData == null)
            {
                return new CollectBattlePassDailyMissionRewardResponse()
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            var dailyMission = await missionService.GetOrCreateBattlePassDailyMissionEvent(accountId, request.EventId, DateTime.UtcNow, request.MissionId);
            if (!missionData.IsCompleted(dailyMission.Score) || dailyMission.IsRewarded)
            {
                return new CollectBattlePassDailyMissionRewardResponse()
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            var result = new CollectBattlePassDailyMissionRewardResponse();
            // A mission without a reward pool is still marked rewarded, with no store call and no
            // inventory changes in the response.
            if (!String.IsNullOrEmpty(missionData.RewardPoolID))
            {
                var item = new AccountTransactionParams(request.EventId, request.MissionId);
                var store = new StoreServiceDto(accountId, null, "Collect BattlePass daily mission reward", EnumTransactionType.CollectBattlePassDailyMissionReward, EnumPlatform.All, item, false);
                store.RewardPools.Add(new StoreServiceDto.RewardPool(missionData.RewardPoolID, 1));
                // Collecting also adds one point to the meta_mission_complete_bp_daily mission
                // counter, sent with the same store request.
                store.MissionParameters.AddScore("meta_mission_complete_bp_daily", 1);
                var storeResult = await storeService.ManageUserResources(store);
                if (storeResult.IsError())
                {
                    return new CollectBattlePassDailyMissionRewardResponse()
                    {
                        ErrorCode = storeResult.ErrorCode,
                    };
                }
                result.InventoryChanges = storeResult.Data;
            }

            dailyMission.IsRewarded = true;
            await dbContext.SaveChangesAsync();

            result.DailyMission = dailyMission.CreateCloudData();
            return result;
        }
        #endregion
        #region BaseEvent
        /// <summary>
        /// Finds enabled GameMode events by id whatever the time window; its callers check
        /// IsRunning themselves.
        /// </summary>
        public async Task<EventCalendar> GetGameModeEvent(string eventID)
        {
            var events = await gameDataService.GetEvents();
            return events.FirstOrDefault(x => x.EventID == eventID && x.EventType == "GameMode" && x.IsEnabled);
        }

        /// <summary>
        /// Grants the one-off new-event reward for the current occurrence of the event, which
        /// GetActualEventIndex identifies. CheckReset receives that index before the collected
        /// check, and IsRewardCollectedSafe is also asked about that index.
        /// </summary>
        public async Task<CollectNewGameModeEventRewardResponse> CollectNewGameModeEventReward(string accountId, string eventId)
        {
            var eventData = await GetGameModeEvent(eventId);
            if (eventData == null)
            {
                return new()
                {
                    ErrorCode = "SR_EventNotFound"
                };
            }

            var serverTime = DateTime.UtcNow;
            if (!eventData.IsRunning(serverTime))
            {
                return new()
                {
                    ErrorCode = "SR_EventNotRunning"
                };
            }

            var eventSetupNewRewardId = await gameDataService.GetEventSetup(eventData.EventID, "event_gamemode_newEventRewardID");
            if (eventSetupNewRewardId == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var eventIndex = eventData.GetActualEventIndex(serverTime);

            var data = await dbContext.GameModeEvents.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);
            if (data == null)
            {
                data = new()
                {
                    AccountId = accountId,
                    EventId = eventId,
                    EventIndex = eventIndex,
                    IsRewardCollected = false,
                    ShardsCollected = 0
                };
                // A new row starts with this occurrence's index and no reward. This method saves
                // it only together with a successful reward, not on an early return.
                dbContext.GameModeEvents.Add(data);
            }
            data.CheckReset(eventIndex);

            //Player alreday collectedthe reward
            if (data.IsRewardCollectedSafe(eventIndex))
            {
                return new()
                {
                    ErrorCode = "SR_CollectNewEventRewardAlreadyRewarded"
                };
            }

            var item = new AccountTransactionParams(eventId);
            var store = new StoreServiceDto(accountId, null, "Collect new gamemode event reward " + eventId, EnumTransactionType.CollectNewEventReward, EnumPlatform.All, item, false);
            store.RewardPools.Add(new StoreServiceDto.RewardPool(eventSetupNewRewardId.StatValue, 1));
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                return new()
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            data.IsRewardCollected = true;
            await dbContext.SaveChangesAsync();

            return new()
            {
                InventoryDelta = storeResult.Data.ItemsDelta,
                GameModeEvent = data.CreateCloudData(),
            };
        }

        /// <summary>
        /// Called after a match to add shards for its result, up to the
        /// event_gamemode_shardEventMaxShards cap. It returns null when no shards apply: event
        /// missing or not running, shard setups absent, an unparsable cap or the cap already
        /// reached. Otherwise it returns the shard item id and the shards actually added, which may
        /// be 0.
        /// </summary>
        public async Task<ItemAmount> AddGameModeEventExtraReward(string accountId, string eventId, GameSessionInfoDto.PlayerIngameInfo gameInfo)
        {
            var eventData = await GetGameModeEvent(eventId);
            if (eventData == null)
            {
                return null;
            }

            var serverTime = DateTime.UtcNow;
            if (!eventData.IsRunning(serverTime))
            {
                logger.LogError("AddGameModeEventExtraReward - event is not running - accountId: " + accountId + " - eventId: " + eventId);
                return null;
            }

            var eventSetups = await gameDataService.GetEventSetups(eventData.EventID);
            var eventSetupMaxShard = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_gamemode_shardEventMaxShards");
            var eventSetupShardItemId = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_gamemode_shardEventItemID");
            var eventSetupShardsForLose = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_gamemode_shardEventShardsForLose");
            var eventSetupShardsForWin = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_gamemode_shardEventShardsForWin");
            var eventSetupShardsForDraw = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_gamemode_shardEventShardsForDraw");
            if (eventSetupShardItemId == null ||
                eventSetupMaxShard == null ||
                eventSetupShardsForLose == null ||
                eventSetupShardsForWin == null ||
                eventSetupShardsForDraw == null)
            {
                // The ?? chain is non-null when at least one setup exists. An event with no shard
                // setups at all therefore returns quietly, and only a partial setup is logged.
                if ((eventSetupShardItemId ?? eventSetupMaxShard ?? eventSetupShardsForLose ?? eventSetupShardsForWin ?? eventSetupShardsForDraw) != null)
                {
                    logger.LogError("AddGameModeEventExtraReward - gamedata error, one of the setup is not set: " + accountId + " - eventId: " + eventId);
                }
                return null;
            }

            var eventIndex = eventData.GetActualEventIndex(serverTime);

            var data = await dbContext.GameModeEvents.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);
            if (data == null)
            {
                data = new()
                {
                    AccountId = accountId,
                    EventId = eventId,
                    EventIndex = eventIndex,
                    IsRewardCollected = false,
                    ShardsCollected = 0
                };
                dbContext.GameModeEvents.Add(data);
                // Unlike CollectNewGameModeEventReward, this method saves a new row right away.
                await dbContext.SaveChangesAsync();
            }
            
            data.CheckReset(eventIndex);



            int maxShard;
            if (!int.TryParse(eventSetupMaxShard.StatValue, out maxShard))
            {
                logger.LogError("AddGameModeEventExtraReward - Parsing 'eventSetupMaxShard' values thrown an error for event " + eventId);
                return null;
            }
            // The cap check reads the count for the current occurrence through GetShardsCollected,
            // while the addition below works on ShardsCollected directly after CheckReset.
            if (data.GetShardsCollected(eventIndex) >= maxShard)
            {
                return null;
            }

            var prevShards = data.ShardsCollected;

            // A missing PlayerTeam adds nothing. Win and Draw have their own setups, and every
            // other MatchResult is paid as a loss. A parse failure is caught and logged and leaves
            // the count unchanged, so 0 added shards are returned.
            if (gameInfo.PlayerTeam != null)
            {
                try
                {
                    data.ShardsCollected += gameInfo.PlayerTeam.MatchResult switch
                    {
                        MatchResult.Win => int.Parse(eventSetupShardsForWin.StatValue),
                        MatchResult.Draw => int.Parse(eventSetupShardsForDraw.StatValue),
                        _ => int.Parse(eventSetupShardsForLose.StatValue),
                    };
                }
                catch (Exception)
                {
                    logger.LogError("AddGameModeEventExtraReward - Parsing stat value thrown an error");
                }
            }
            // Clamps to the cap, and the returned quantity is the real gain: with cap 10, 8
            // collected and 5 for a win, the count becomes 10 and 2 shards are reported.
            data.ShardsCollected = Math.Min(data.ShardsCollected, maxShard);

            var addedShards = data.ShardsCollected - prevShards;

            await dbContext.SaveChangesAsync();

            return new()
            {
                ItemId = eventSetupShardItemId.StatValue,
                Quantity = addedShards,
            };
        }

        /// <summary>
        /// Returns all stored game-mode rows of the account, across every event and occurrence.
        /// </summary>
        public async Task<List<GameModeEventCloudData>> GetGameModeEvents(string accountId)
        {
            return await dbContext.GameModeEvents
                .Where(x => x.AccountId == accountId)
                .Select(x => x.CreateCloudData())
                .ToListAsync();
        }
        #endregion
        #region DailyVideo
        /// <summary>
        /// Returns the account's state for the first running DailyVideo event, or null if none is
        /// running. The row lookup is synchronous, and a newly created row is only added to the
        /// context, not saved here.
        /// </summary>
        public async Task<DailyVideoCloudData?> GetActualDailyVideo(string accountId)
        {
            var eventData = await GetActualDailyVideoEvent();
            if (eventData == null)
            {
                return null;
            }

            var serverTime = DateTime.UtcNow;
            var eventIndex = eventData.GetActualEventIndex(serverTime);

            var data = dbContext.DailyVideoEvents.FirstOrDefault(x => x.AccountId == accountId && x.EventId == eventData.EventID);
            if (data == null)
            {
                data = DailyVideoEvent.Create(accountId, eventData.EventID, eventIndex);
                dbContext.DailyVideoEvents.Add(data);
            }
            // Receives the current occurrence index before the state is returned, so the client
            // sees the row as CheckReset leaves it for that index.
            data.CheckReset(eventIndex);

            return data.CreateCloudData();
        }
        public async Task<EventCalendar> GetActualDailyVideoEvent()
        {
            var serverTime = DateTime.UtcNow;

            var events = await gameDataService.GetEvents();
            return events.FirstOrDefault(x => x.IsRunning(serverTime) && x.EventType == "DailyVideo" && x.IsEnabled);
        }

        public async Task<EventCalendar> GetDailyVideoEvent(string eventID)
        {
            var events = await gameDataService.GetEvents();
            return events.FirstOrDefault(x => x.EventID == eventID && x.EventType == "DailyVideo" && x.IsEnabled);
        }

        /// <summary>
        /// Rewards are handed out in sequence. The reward row is chosen by the account's
        /// ActualIndex within the event's reward pool, and ActualIndex is incremented only after
        /// the grant succeeds. Once the index passes the last row, SR_DailyVideoEventNotFound is
        /// returned.
        /// </summary>
        public async Task<CollectDailyVideoRewardResponse> CollectDailyVideoReward(string accountId, string eventId)
        {
            var eventData = await GetDailyVideoEvent(eventId);
            if (eventData == null)
            {
                return new()
                {
                    ErrorCode = "SR_EventNotFound"
                };
            }

            var serverTime = DateTime.UtcNow;
            if (!eventData.IsRunning(serverTime))
            {
                return new()
                {
                    ErrorCode = "SR_EventNotRunning"
                };
            }

            var eventIndex = eventData.GetActualEventIndex(serverTime);

            var accountDailyVideo = dbContext.DailyVideoEvents.FirstOrDefault(x => x.AccountId == accountId && x.EventId == eventId);
            if (accountDailyVideo == null)
            {
                accountDailyVideo = DailyVideoEvent.Create(accountId, eventId, eventIndex);
                dbContext.DailyVideoEvents.Add(accountDailyVideo);
            }

            accountDailyVideo.CheckReset(eventIndex);

            var eventSetup = await gameDataService.GetEventSetup(eventData.EventID, "event_dailyvideo_rewardPoolID");
            if (eventSetup == null)
            {
                return new()
                {
                    ErrorCode = "SR_EventHasBrokenSetups"
                };
            }

            var data = (await gameDataService.GetDailyVideoEvents()).FirstOrDefault(x => x.PoolID == eventSetup.StatValue && x.Index == accountDailyVideo.ActualIndex);
            if(data == null)
            {
                return new()
                {
                    ErrorCode = "SR_DailyVideoEventNotFound"
                };
            }

            // The transaction records the event id, its setup id and the occurrence index as text.
            var item = new AccountTransactionParams(eventId, eventData.EventSetupID, $"{eventIndex}");
            var store = new StoreServiceDto(accountId, null, "Daily video reward", EnumTransactionType.DailyVideoReward, EnumPlatform.All, item, false);
            store.RewardPools.Add(new StoreServiceDto.RewardPool(data.RewardID, 1));
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                return new()
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            accountDailyVideo.ActualIndex++;
            await dbContext.SaveChangesAsync();

            return new()
            {
                DailyVideoCloudData = accountDailyVideo.CreateCloudData(),
                InventoryChanges = storeResult.Data,
            };
        }
        #endregion
        #region DailyLogin
        /// <summary>
        /// Maps GetActualDailyLogins' rows to cloud data and passes on its null when no DailyLogin
        /// event is running.
        /// </summary>
        public async Task<List<DailyLoginCloudData>> GetActualDailyLoginCloudDatas(string accountId)
        {
            var events = await GetActualDailyLogins(accountId);
            if (events == null)
            {
                return null;
            }

            return events.Select(x => x.CreateCloudData()).ToList();
        }

        /// <summary>
        /// Returns the account's rows for every running DailyLogin event whose MinCareerXP the
        /// account's career points meet. Missing rows are created in one batch and saved. Null
        /// means no DailyLogin event is running; an empty list means events are running but none is
        /// unlocked.
        /// </summary>
        public async Task<List<DailyLoginEvent>> GetActualDailyLogins(string accountId)
        {
            var actualEvents = await GetActualDailyLoginEvents();

            if (actualEvents == null || actualEvents.Count == 0)
            {
                return null;
            }

            var careerPoints = await GetCareerPoints(accountId);
            actualEvents = actualEvents.Where(x => x.MinCareerXP <= careerPoints).ToList();

            var ids = actualEvents.Select(x => x.EventID).ToList();

            // Synchronous query; the id list becomes an IN filter.
            var dbEvents = dbContext.DailyLoginEvents
                .Where(x => x.AccountId == accountId && ids.Contains(x.EventId))
                .ToList();

            var dbEventIds = dbEvents.Select(x => x.EventId).ToList();
            // What remains in ids has no row yet. For example, running ids A, B and C with stored
            // rows for A and C leaves only B to create.
            ids.RemoveAll(x => dbEventIds.Contains(x));
            if (ids.Count == 0)
            {
                return dbEvents;
            }

            for (int i = 0; i < ids.Count; i++)
            {
                var newRow = DailyLoginEvent.Create(accountId, ids[i]);
                dbContext.DailyLoginEvents.Add(newRow);
                dbEvents.Add(newRow);
            }

            await dbContext.SaveChangesAsync();

            return dbEvents;
        }

        public async Task<EventCalendar> GetDailyLoginEvent(string eventID)
        {
            var events = await gameDataService.GetEvents();
            return events.FirstOrDefault(x => x.EventID == eventID && x.EventType == "DailyLogin" && x.IsEnabled);
        }

        public async Task<List<EventCalendar>> GetActualDailyLoginEvents()
        {
            var serverTime = DateTime.UtcNow;

            var events = await gameDataService.GetEvents();
            return events.Where(x => x.EventType == "DailyLogin" && x.IsRunning(serverTime) && x.IsEnabled).ToList();
        }

        /// <summary>
        /// Advances ActualDay at most once per UTC calendar day for each event. A login at 00:10
        /// after one at 23:50 the day before counts, while a second login on the same day does not.
        /// Days without a login add nothing, so ActualDay counts login days, not elapsed days.
        /// </summary>
        public async Task AddDailyLogin(string accountId)
        {
            var dailyLogins = await GetActualDailyLogins(accountId);
            if (dailyLogins == null)
            {
                return;
            }

            var hasChange = false;
            var serverTime = DateTime.UtcNow;

            dailyLogins.ForEach(x =>
            {
                if (x.LastLoginDate.Date < serverTime.Date)
                {
                    hasChange = true;
                    x.LastLoginDate = serverTime;
                    x.ActualDay++;
                }
            });

            // Saves only when a row changed; rows created by GetActualDailyLogins were already
            // saved there.
            if (hasChange)
            {   
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Charges the event_dailylogin_paidTierPricePoolID price once and sets IsPaid, which
        /// unlocks the Paid reward track in CollectDailyLoginReward. A second purchase is refused
        /// before the price setup is read.
        /// </summary>
        public async Task<BuyDailyLoginPaidTierResponse> BuyDailyLoginPaidTier(string accountId, string eventId)
        {
            var eventData = await GetDailyLoginEvent(eventId);
            if (eventData == null)
            {
                return new()
                {
                    ErrorCode = "SR_EventNotFound"
                };
            }

            var serverTime = DateTime.UtcNow;
            if (!eventData.IsRunning(serverTime))
            {
                return new()
                {
                    ErrorCode = "SR_EventNotRunning"
                };
            }

            var accountDailyLogin = dbContext.DailyLoginEvents.FirstOrDefault(x => x.AccountId == accountId && x.EventId == eventId);
            if (accountDailyLogin == null)
            {
                accountDailyLogin = DailyLoginEvent.Create(accountId, eventId);
                dbContext.DailyLoginEvents.Add(accountDailyLogin);
            }

            if (accountDailyLogin.IsPaid)
            {
                return new()
                {
                    ErrorCode = "SR_DailyLoginAlreadyBought"
                };
            }

            var eventSetup = await gameDataService.GetEventSetup(eventData.EventID, "event_dailylogin_paidTierPricePoolID");
            if (eventSetup == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            // The transaction records the event, its setup id and the day the account had reached
            // when buying.
            var item = new AccountTransactionParams(eventId,eventData.EventSetupID,$"{accountDailyLogin.ActualDay}");
            var store = new StoreServiceDto(accountId, null, "Buy daily login paid tier", EnumTransactionType.BuyDailyLoginEventPaidTier, EnumPlatform.All, item, false);
            store.PricePools.Add(new StoreServiceDto.PricePool(eventSetup.StatValue, 1));
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                return new()
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            accountDailyLogin.IsPaid = true;
            await dbContext.SaveChangesAsync();

            return new()
            {
                DailyLoginCloudData = accountDailyLogin.CreateCloudData(),
                InventoryChanges = storeResult.Data,
            };
        }

        /// <summary>
        /// Any day up to ActualDay can be collected, in any order and late, once per track. The
        /// Paid track requires IsPaid. The reward row is matched on pool id, day index and track
        /// name.
        /// </summary>
        public async Task<CollectDailyLoginRewardResponse> CollectDailyLoginReward(string accountId, string eventId, int index, bool isPaid)
        {
            var eventData = await GetDailyLoginEvent(eventId);
            if (eventData == null)
            {
                return new()
                {
                    ErrorCode = "SR_EventNotFound"
                };
            }

            var serverTime = DateTime.UtcNow;
            if (!eventData.IsRunning(serverTime))
            {
                return new()
                {
                    ErrorCode = "SR_EventNotRunning"
                };
            }

            var accountDailyLogin = dbContext.DailyLoginEvents
                .FirstOrDefault(x => x.AccountId == accountId && x.EventId == eventId);
            if (accountDailyLogin == null)
            {
                accountDailyLogin = DailyLoginEvent.Create(accountId, eventId);
                dbContext.DailyLoginEvents.Add(accountDailyLogin);
            }

            // An index equal to ActualDay is allowed: with ActualDay 3, indexes up to 3 are open
            // and 4 is refused.
            if (index > accountDailyLogin.ActualDay)
            {
                return new()
                {
                    ErrorCode = "SR_CollectDailyLoginNotCollectable"
                };
            }

            var eventSetupRewardPooID = await gameDataService.GetEventSetup(eventData.EventID, "event_dailylogin_rewardPoolID");
            if (eventSetupRewardPooID == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            if (isPaid && !accountDailyLogin.IsPaid)
            {
                return new()
                {
                    ErrorCode = "SR_CollectDailyLoginNotCollectable"
                };
            }

            var typeStr = isPaid ? "Paid" : "Free";
            var data = (await gameDataService.GetDailyLoginEvents()).FirstOrDefault(x => x.PoolID == eventSetupRewardPooID.StatValue && x.Index == index && x.Type == typeStr);
            if (data == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }
            
            // A null list is treated as empty. Collected days are kept as comma-separated text per
            // track, so "1,2" plus 4 becomes "1,2,4" after the grant.
            var ids = isPaid ? accountDailyLogin.CollectedPaidRewards : accountDailyLogin.CollectedFreeRewards;
            if (ids == null)
            {
                ids = "";
            }

            var indexes = new List<string>(ids.Split(',', StringSplitOptions.RemoveEmptyEntries));
            if (!String.IsNullOrEmpty(indexes.Find(x => x == index.ToString())))
            {
                return new()
                {
                    ErrorCode = "SR_CollectDailyLoginRewardAlreadyCollected"
                };
            }

            var item = new AccountTransactionParams(eventId, eventData.EventSetupID, $"{index}", typeStr);
            var store = new StoreServiceDto(accountId, null, "Daily login reward", EnumTransactionType.DailyLoginReward, EnumPlatform.All, item, false);
            store.RewardPools.Add(new StoreServiceDto.RewardPool(data.RewardID, 1));
            var storeResult = await storeService.ManageUserResources(store);
            if (storeResult.IsError())
            {
                return new()
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            indexes.Add(index.ToString());
            ids = string.Join(',', indexes);
            if (isPaid)
            {
                accountDailyLogin.CollectedPaidRewards = ids;
            }
            else
            {
                accountDailyLogin.CollectedFreeRewards = ids;
            }

            await dbContext.SaveChangesAsync();

            return new()
            {
                DailyLoginCloudData = accountDailyLogin.CreateCloudData(),
                InventoryChanges = storeResult.Data,
            };
        }

        /// <summary>
        /// Marks the event completed once ActualDay has reached 7. Unlike the other daily-login
        /// methods it returns null for an unknown event and does not check the time window. Calling
        /// it again only sets the flag again.
        /// </summary>
        public async Task<CompleteDailyLoginResponse> CompleteDailyLogin(string accountId, string eventId)
        {
            var eventData = await GetDailyLoginEvent(eventId);
            if (eventData == null)
            {
                return null;
            }

            var accountDailyLogin = dbContext.DailyLoginEvents
                .FirstOrDefault(x => x.AccountId == accountId && x.EventId == eventData.EventID);
            if (accountDailyLogin == null)
            {
                accountDailyLogin = DailyLoginEvent.Create(accountId, eventId);
                dbContext.DailyLoginEvents.Add(accountDailyLogin);
            }

            if (accountDailyLogin.ActualDay < 7)
            {
                return new()
                {
                    ErrorCode = "SR_CompleteDailyLoginNotCollectableYet"
                };
            }

            accountDailyLogin.IsCompleted = true;

            await dbContext.SaveChangesAsync();

            return new()
            {
                DailyLoginCloudData = accountDailyLogin.CreateCloudData()
            };
        }
        #endregion
        #region WeaponForge
        /// <summary>
        /// Returns the running, enabled WeaponForge events from the calendar.
        /// </summary>
        public async Task<List<EventCalendar>> GetActualWeaponForgeEvents(string accountId)
        {
            var serverTime = DateTime.UtcNow;

            var events = await gameDataService.GetEvents();
            return events.Where(x => x.IsRunning(serverTime) && x.EventType == "WeaponForge" && x.IsEnabled).ToList();
        }

        /// <summary>
        /// Synchronous; returns every stored forge row of the account, whether or not its event is
        /// still running.
        /// </summary>
        public List<WeaponForgeCloudData> GetActualWeaponForges(string accountId)
        {
            return dbContext.WeaponForgeEvents
                .Where(x => x.AccountId == accountId)
                .Select(x => x.CreateCloudData())
                .ToList();
        }

        public async Task<EventCalendar> GetWeaponForgeEvent(string eventID)
        {
            var events = await gameDataService.GetEvents();
            return events.FirstOrDefault(x => x.EventID == eventID && x.EventType == "WeaponForge" && x.IsEnabled);
        }

        /// <summary>
        /// Returns the stored row, or adds a new one with LastForgeDate at DateTime.MinValue so
        /// that SetWeaponForge's same-day check never matches it. A new row is saved only if a
        /// caller saves.
        /// </summary>
        public WeaponForgeEvent GetWeaponForge(string accountId, string eventId)
        {
            var data = dbContext.WeaponForgeEvents.FirstOrDefault(x => x.AccountId == accountId && x.EventId == eventId);
            if (data == null)
            {
                data = new()
                {
                    AccountId = accountId,
                    EventId = eventId,
                    LastForgeDate = DateTime.MinValue,
                };
                dbContext.WeaponForgeEvents.Add(data);
            }

            return data;
        }

        /// <summary>
        /// A forge already recorded on the current UTC day returns the row untouched. Otherwise
        /// only the video path stamps the current time and saves. With isVideo false the row comes
        /// back with its old date, and a newly created row is not saved here.
        /// </summary>
        public async Task<WeaponForgeEvent> SetWeaponForge(string accountId, string eventId, bool isVideo)
        {
            var serverTime = DateTime.UtcNow;

            var dbWeaponForge = GetWeaponForge(accountId, eventId);
            if (dbWeaponForge.LastForgeDate.Date >= serverTime.Date)
            {
                return dbWeaponForge;
            }

            if (isVideo)
            {
                dbWeaponForge.LastForgeDate = serverTime;
                await dbContext.SaveChangesAsync();
            }

            return dbWeaponForge;
        }
        #endregion

        #region Borrowing

        public async Task<EventCalendar> GetBorrowEvent(string eventID)
        {
            var events = await gameDataService.GetEvents();
            return events.FirstOrDefault(x => x.EventID == eventID && x.EventType == "Borrowing" && x.IsEnabled);
        }

        /// <summary>
        /// Charges a rising price per borrow within one event occurrence, up to
        /// event_borrowing_dailyLimit borrows. The counter resets when GetActualEventIndex moves to
        /// a new occurrence. Any exception is logged and turned into SR_DataOrServiceError carrying
        /// its message.
        /// </summary>
        public async Task<BorrowCharacterResponse> BorrowCharacter(string accountId, EventCalendar eventData, List<EventCalendar.Setup> eventSetups)
        {
            try
            {
                var eventId = eventData.EventID;

                var serverTime = DateTime.UtcNow;
                var eventIndex = eventData.GetActualEventIndex(serverTime);

                var data = await dbContext.BorrowingEvents.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);
                if (data == null)
                {
                    data = new()
                    {
                        AccountId = accountId,
                        EventId = eventId,
                        EventIndex = eventIndex,
                        BorrowCount = 0
                    };
                    dbContext.BorrowingEvents.Add(data);
                }
                else if (data.EventIndex != eventIndex)
                {
                    data.EventIndex = eventIndex;
                    data.BorrowCount = 0;
                }

                // The price setup key depends on the borrows already made in this occurrence: the
                // first borrow uses event_borrowing_price, the second price2, and from the fifth
                // on price5.
                var borrowPrice = GetBorrowPrice(data.BorrowCount);
                var eventSetupPrice = eventSetups.FirstOrDefault(x => x.StatType == borrowPrice);
                var eventSetupDailyLimit = eventSetups.FirstOrDefault(x => x.StatType == "event_borrowing_dailyLimit");

                // Missing setups are reported to the player as not allowed to borrow; the details
                // go only to the log.
                if (eventSetupPrice == null || eventSetupDailyLimit == null)
                {
                    logger.LogError("BorrowCharacter internal broken eventSetups data for event " + eventId);
                    return new() { ErrorCode = "SR_BorrowCharacter_UserCantBorrow" };
                }

                int dailyLimit;
                if (!int.TryParse(eventSetupDailyLimit.StatValue, out dailyLimit))
                {
                    logger.LogError("BorrowCharacter cannot parse dailyLimit from " + eventSetupDailyLimit.StatValue + " for event " + eventId);
                    return new() { ErrorCode = "SR_BorrowCharacter_UserCantBorrow" };
                }

                var borrowCount = eventIndex == data.EventIndex ? data.BorrowCount : 0;
                // With a limit of 3, borrows are allowed at counts 0, 1 and 2, and the fourth is
                // refused.
                if (borrowCount >= dailyLimit)
                {
                    return new() { ErrorCode = "SR_BorrowCharacterDailyLimitReached" };
                }

                var store = new StoreServiceDto(accountId, null, "Borrow Character", EnumTransactionType.BorrowCharacter, EnumPlatform.All, null, false);
                store.PricePools.Add(new StoreServiceDto.PricePool(eventSetupPrice.StatValue, 1));

                var result = await storeService.ManageUserResources(store);
                if (result.IsError())
                {
                    return new()
                    {
                        ErrorCode = result.ErrorCode,
                        MessageParameters = result.MessageParameters
                    };
                }

                // Counted only after the charge succeeds; the row, whether new or reset, is saved
                // together with the new count.
                data.BorrowCount++;
                await dbContext.SaveChangesAsync();

                return new()
                {
                    BorrowingEvent = data.CreateCloudData(),
                    InventoryChanges = result.Data,
                };
            }
            catch (Exception ex)
            {
                logger.LogError($"BorrowCharacter {accountId}_{eventData?.EventID} exception - {ex}");
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError",
                    MessageParameters = new[] { ex.Message }
                };
            }
        }

        /// <summary>
        /// Refunds the most recent borrow. The price key is chosen from BorrowCount - 1, the count
        /// at which the last charge was made, so a count of 2 refunds event_borrowing_price2. The
        /// count drops by one only if the refund grant succeeds, and the store result is returned
        /// on success and on failure.
        /// </summary>
        public async Task<BaseResponse<InventoryChanges>> RollBackBorrow(string accountId, string eventId)
        {
            try
            {
                var data = await dbContext.BorrowingEvents.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);
                // No row, or zero borrows, means there is nothing to roll back.
                if (data == null || data.BorrowCount == 0)
                {
                    return new BaseResponse<InventoryChanges>()
                    {
                        ErrorCode = "SR_RollbackBorrowCharacterFailed",
                    };
                }

                var poolId = GetBorrowPrice(data.BorrowCount - 1);
                var serverTime = DateTime.UtcNow;

                var eventData = await GetBorrowEvent(eventId);
                var eventSetupPrice = await gameDataService.GetEventSetup(eventData.EventID, poolId);

                // The item list GetItemsToBurn returns for that price pool is granted back as the
                // refund; a null list stops the rollback.
                var itemsForPrice = await storeService.GetItemsToBurn(EnumPlatform.All, eventSetupPrice.StatValue);
                if (itemsForPrice == null)
                {
                    logger.LogError("RollBackBorrow to burn is null by eventSetupPrice.StatValue - " + eventSetupPrice?.StatValue);
                    return new BaseResponse<InventoryChanges>()
                    {
                        ErrorCode = "SR_Store_PricePoolFailed",
                    };
                }

                var store = new StoreServiceDto(accountId, null, "Borrow character price rollback, eventId: " + eventId, EnumTransactionType.BorrowCharacter, EnumPlatform.All, null, false);
                store.ToReward.Items.AddRange(itemsForPrice);
                var result = await storeService.ManageUserResources(store);

                if (!result.IsError())
                {
                    data.BorrowCount--;
                    await dbContext.SaveChangesAsync();
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.LogError($"RollBackBorrow {accountId}_{eventId}. exception - {ex}");
                return new BaseResponse<InventoryChanges>()
                {
                    ErrorCode = "SR_DataOrServiceError",
                    MessageParameters = new[] { ex.Message }
                };
            }
        }

        public async Task<List<BorrowingEventCloudData>> GetBorrowingEvents(string accountId)
        {
            return await dbContext.BorrowingEvents
                .Where(x => x.AccountId == accountId)
                .Select(x => x.CreateCloudData())
                .ToListAsync();
        }

        /// <summary>
        /// Maps the borrow count to a setup key. Counts 0 to 3 pick the first four keys, and any
        /// other value, negatives included, maps to event_borrowing_price5.
        /// </summary>
        public string GetBorrowPrice(int borrowCount)
        {
            return borrowCount switch
            {
                0 => "event_borrowing_price",
                1 => "event_borrowing_price2",
                2 => "event_borrowing_price3",
                3 => "event_borrowing_price4",
                _ => "event_borrowing_price5"
            };
        }
        #endregion

        #region ChallengeEvents

        /// <summary>
        /// Creates the account's challenge row with a score of 0 and the join time. Every refusal,
        /// whether an unknown event, an event that is not running or an existing row, returns
        /// SR_DataOrServiceError.
        /// </summary>
        public async Task<JoinChallengeEventResponse> JoinChallengeEvent(string accountId, JoinChallengeEventRequest request)
        {
            var eventData = await gameDataService.GetEventById(request.EventId);
            if (eventData == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }
            var now = DateTime.UtcNow;
            if (!eventData.IsRunning(now))
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var challengeEvent = await missionService.GetChallengeEvent(accountId, request.EventId);
            if (challengeEvent != null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }
            challengeEvent = new();
            challengeEvent.AccountId = accountId;
            challengeEvent.EventId = request.EventId;
            challengeEvent.ChangedUTC = now;
            challengeEvent.Score = 0;

            dbContext.ChallengeEvents.Add(challengeEvent);
            await dbContext.SaveChangesAsync();

            return new()
            {
                ChallengeEvent = challengeEvent.CreateCloudData()
            };
        }
        #endregion
        #region MissionEvent

        /// <summary>
        /// The mission must belong to the event's event_missions_missionCategory, its score must
        /// meet completion and it must not be rewarded yet; all refusals share
        /// SR_DataOrServiceError. As with daily missions, a mission without a reward pool is still
        /// marked rewarded.
        /// </summary>
        public async Task<CollectMissionEventMissionRewardResponse> CollectMissionEventMissionReward(string accountId, CollectMissionEventMissionRewardRequest request)
        {
            var eventData = await gameDataService.GetEventById(request.EventId);
            if (eventData == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }
            var now = DateTime.UtcNow;
            if (!eventData.IsRunning(now))
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var eventSetup = await gameDataService.GetEventSetup(eventData.EventID, "event_missions_missionCategory");
            var category = eventSetup.StatValue;

            var missionDatas = await gameDataService.GetMissionDatas();
            var missionData = missionDatas.FirstOrDefault(x => x.CategoryID == category && x.MissionID == request.MissionId);
            if (missionData == null)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            // GetOrCreateMissionEventMission supplies the account's per-mission row, which holds
            // both the score and the rewarded flag.
            var missionEventMission = await missionService.GetOrCreateMissionEventMission(accountId, request.EventId, request.MissionId);
            if (!missionData.IsCompleted(missionEventMission.Score) || missionEventMission.IsRewarded)
            {
                return new()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var result = new CollectMissionEventMissionRewardResponse();
            if (!String.IsNullOrEmpty(missionData.RewardPoolID))
            {
                var item = new AccountTransactionParams(request.EventId, request.MissionId);
                var store = new StoreServiceDto(accountId, null, "Collect mission event mission reward", EnumTransactionType.CollectMissionEventMissionReward, EnumPlatform.All, item, false);
                store.RewardPools.Add(new StoreServiceDto.RewardPool(missionData.RewardPoolID, 1));
                var storeResult = await storeService.ManageUserResources(store);
                if (storeResult.IsError())
                {
                    return new()
                    {
                        ErrorCode = storeResult.ErrorCode
                    };
                }
                result.InventoryChanges = storeResult.Data;
            }

            missionEventMission.IsRewarded = true;
            await dbContext.SaveChangesAsync();

            result.MissionEventMission = missionEventMission.CreateCloudData();
            return result;
        }

        /// <summary>
        /// Grants the event's final reward once every mission in its category has a rewarded row.
        /// Each refusal is logged with the account and event ids and has its own error code.
        /// </summary>
        public async Task<CollectMissionEventFinalRewardResponse> CollectMissionEventFinalReward(string accountId, CollectMissionEventFinalRewardRequest request)
        {
            var eventData = await gameDataService.GetEventById(request.EventId);
            if (eventData == null)
            {
                logger.LogError("CollectMissionEventFinalReward - Event not found - accountId: " + accountId + ", eventId: " + request.EventId);
                return new()
                {
                    ErrorCode = "SR_EventNotFound"
                };
            }
            var now = DateTime.UtcNow;
            if (!eventData.IsRunning(now))
            {
                logger.LogError("CollectMissionEventFinalReward - Event is not running - accountId: " + accountId + ", eventId: " + request.EventId);
                return new()
                {
                    ErrorCode = "SR_EventNotRunning"
                };
            }

            var eventSetups = await gameDataService.GetEventSetups(eventData.EventID);
            var rewardPoolId = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_missions_finalRewardPoolID")?.StatValue;
            var category = eventSetups.Data.FirstOrDefault(x => x.StatType == "event_missions_missionCategory")?.StatValue;

            var missionDatas = await gameDataService.GetMissionDatas();
            missionDatas = missionDatas.Where(x => x.CategoryID == category).ToList();
            var missionIds = missionDatas.Select(x => x.MissionID);

            var missionEventMissions = await dbContext.MissionEventMissions
                .Where(x => x.EventId == request.EventId && x.AccountId == accountId && missionIds.Contains(x.MissionID))
                .ToListAsync();

            // Counting rows checks that every mission in the category has a row for this account.
            // Rows marked rewarded by CollectMissionEventMissionReward passed its completion check
            // first. A category with no missions passes with zero rows.
            if (missionEventMissions.Count != missionDatas.Count)
            {
                logger.LogError("CollectMissionEventFinalReward - Not all mission completed - accountId: " + accountId + ", eventId: " + request.EventId);
                return new()
                {
                    ErrorCode = "SR_MissionEvent_NotAllMissionCompleted"
                };
            }

            foreach (var meMission in missionEventMissions)
            {
                if (!meMission.IsRewarded)
                {
                    logger.LogError("CollectMissionEventFinalReward - Not all mission rewarded - accountId: " + accountId + ", eventId: " + request.EventId);
                    return new()
                    {
                        ErrorCode = "SR_MissionEvent_NotAllMissionRewarded"
                    };
                }
            }

            // The event-level row must already exist; a null from GetMissionEvent is reported with
            // the already-rewarded code.
            var missionEvent = await missionService.GetMissionEvent(accountId, request.EventId);
            if (missionEvent == null || missionEvent.IsRewarded)
            {
                logger.LogError("CollectMissionEventFinalReward - Final reward already rewarded - accountId: " + accountId + ", eventId: " + request.EventId);
                return new()
                {
                    ErrorCode = "SR_MissionEvent_FinalRewardAlreadyRewarded"
                };
            }

            var result = new CollectMissionEventFinalRewardResponse();
            // Without a final reward pool setup, the event is still marked rewarded with no grant.
            if (!String.IsNullOrEmpty(rewardPoolId))
            {
                var item = new AccountTransactionParams(request.EventId);
                // Recorded under the same transaction type as single mission rewards, with only
                // the event id as its parameter.
                var store = new StoreServiceDto(accountId, null, "Collect mission event final reward", EnumTransactionType.CollectMissionEventMissionReward, EnumPlatform.All, item, false);
                store.RewardPools.Add(new StoreServiceDto.RewardPool(rewardPoolId, 1));
                var storeResult = await storeService.ManageUserResources(store);
                if (storeResult.IsError())
                {
                    return new()
                    {
                        ErrorCode = storeResult.ErrorCode
                    };
                }
                result.InventoryChanges = storeResult.Data;
            }

            missionEvent.IsRewarded = true;
            await dbContext.SaveChangesAsync();

            result.MissionEvent = missionEvent.CreateCloudData();
            return result;
        }
        #endregion
    }
}
