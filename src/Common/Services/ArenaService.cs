/*
 * Manages per-account arena event entries: it creates them as battles and scores arrive, ranks
 * them into leaderboards, sells premium entry and pays out rewards once an event ends.
 * DistributeArenaRewards drives the payout. GetRewardableArenas finds ended event and premium
 * pairs that still have unrewarded entries. The per-event leaderboard ranks those entries and
 * marks banned players as handled, and each remaining entry gets a queued reward through
 * StoreService and an inbox message. Players see a leaderboard cut down to the top ten plus a
 * window around themselves, and CollectArenaLeaderboardReward reports their final rank. All
 * methods share one GameContext, so a tracked entity changed by one call is written by the next
 * SaveChangesAsync.
 */
using WelsaLor.Data;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Common.Abstraction.Services;
using WelsaLor.Services;
using Common.Dto;
using Common.Dto.GameData;
using Common.Dto.Arena;
using Common.Dto.Store;
using static Common.Dto.GameData.Arena;
using WelsaLor.Data.Entities;
using Common.Data.Entities;

namespace Common.Services
{
    public class ArenaService
    {
        /// <summary>
        /// Shared by every method here; several methods change entities that an earlier query
        /// loaded and depend on this context to write them.
        /// </summary>
        private readonly GameContext dbContext;
        private readonly IGameDataService gameDataService;
        private readonly GameEventService gameEventService;
        private readonly StoreService storeService;
        private readonly InboxService inboxService;
        private readonly ILogger<ArenaService> logger;

        public ArenaService(IGameDataService gameDataService, GameEventService gameEventService, StoreService storeService, InboxService inboxService, ILogger<ArenaService> logger, GameContext dbContext)
        {
            this.gameDataService = gameDataService;
            this.gameEventService = gameEventService;
            this.storeService = storeService;
            this.inboxService = inboxService;
            this.logger = logger;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Returns one entry per distinct event and premium-flag pair that still has unrewarded
        /// leaderboard entries, keeping only pairs whose arena event exists and has ended at the
        /// time of the call.
        /// </summary>
        public async Task<List<RewardableArenaLeaderboard>> GetRewardableArenas()
        {
            var now = DateTime.UtcNow;

            // The score-or-premium filter matches the one the leaderboard query uses, so a pair is
            // only reported when it could have rankable entries.
            var uniqueRewardablePremiumStates = await dbContext.AccountArenas.Where(x => (x.IsPremium || x.LeaderboardScore > 0) && !x.IsRewarded)
                .Select(x => new { x.EventId, x.IsPremium }).Distinct().ToListAsync();

            List<RewardableArenaLeaderboard> rewardableArenas = new List<RewardableArenaLeaderboard>();

            foreach (var uniqueState in uniqueRewardablePremiumStates)
            {
                // The event is looked up once per pair, so an event with both a premium and a
                // normal leaderboard is fetched twice.
                var evt = await gameEventService.GetArena(uniqueState.EventId);

                if (evt != null && evt.IsEnded(now))
                {
                    rewardableArenas.Add(new RewardableArenaLeaderboard
                    {
                        EventId = uniqueState.EventId,
                        IsPremium = uniqueState.IsPremium
                    });
                }
            }

            return rewardableArenas;
        }

        /// <summary>
        /// Builds the full ranking for one event and one premium flag: highest score first, and on
        /// equal scores the entry with the earlier ChangeTime ranks higher. For the normal board
        /// only entries with a positive score appear; for the premium board every premium entry
        /// appears, even at zero. As a side effect, unrewarded entries of banned accounts are
        /// marked rewarded and shown and saved, but they stay in the returned list and keep their
        /// place in the ordering.
        /// </summary>
        public async Task<List<GetArenaLeaderboardDto>> GetArenaLeaderboard(string eventId, bool isPremium)
        {
            // VIP status only counts towards the result when this feature flag is on; otherwise
            // HasVIPSubscription is false for every row.
            var isVIPEnabled = await gameDataService.IsFeatureEnabled("featureunlock_eventID_vipsubscription");
            var arenas = await dbContext.AccountArenas.Include(x => x.Account)
                .Where(x => x.EventId == eventId && (x.IsPremium || x.LeaderboardScore > 0) && x.IsPremium == isPremium)
                .OrderByDescending(x => x.LeaderboardScore)
                .ThenBy(x => x.ChangeTime)
                .Select(arena => new GetArenaLeaderboardDto
                {
                    Arena = arena,
                    Nickname = arena.Account.Nickname,
                    LastPremiumBattlePassId = arena.Account.LastPremiumBattlePassId,
                    HasVIPSubscription = isVIPEnabled && arena.Account.HasVIPSubscription()
                })
                .ToListAsync();

            var accIds = arenas.Select(x => x.Arena.AccountId).ToList();
            // A ban counts as active only when it has no end time and was not lifted manually;
            // timed bans are ignored here.
            var bannedUserIds = await dbContext.AccountBans.Where(x => accIds.Contains(x.AccountId) && !x.IsUnbannedManually && x.EndAt == null).Select(x => x.AccountId).ToListAsync();
            // Entries already rewarded are left alone, so a ban placed after payout does not alter
            // them.
            var bannedEntries = arenas.Where(x => !x.Arena.IsRewarded && bannedUserIds.Contains(x.Arena.AccountId)).ToList();

            foreach (var bannedEntry in bannedEntries)
            {
                // Setting both flags keeps DistributeArenaRewards from paying this entry and
                // CollectArenaLeaderboardReward from reporting it.
                bannedEntry.Arena.IsRewarded = true;
                bannedEntry.Arena.IsRewardShowed = true;
            }

            // Only writes when something changed, so routine leaderboard reads do not trigger a
            // save.
            if (bannedEntries.Count > 0)
            {
                await dbContext.SaveChangesAsync();
            }

            return arenas;
        }

        /// <summary>
        /// Counts every entry for the event and flag, including zero-score normal entries, so for
        /// the normal board this can be larger than the number of rows GetArenaLeaderboard returns.
        /// </summary>
        public async Task<int> GetLeaderboardMemberCount(string eventId, bool isPremium)
        {
            return await dbContext.AccountArenas.AsNoTracking().Where(x => x.EventId == eventId && x.IsPremium == isPremium).CountAsync();
        }

        /// <summary>
        /// Produces the view one player sees: the top ten ranked entries, then, if the player is
        /// outside them or absent, a second block near the player. Each returned member gets its
        /// selected loadout attached, and the total member count comes from
        /// GetLeaderboardMemberCount.
        /// </summary>
        public async Task<ArenaLeaderboard> GetArenaLeaderboard(string accountId, string eventId, bool isPremium)
        {
            // Calling the full ranking here also applies the ban marking and its save.
            var arenas = await GetArenaLeaderboard(eventId, isPremium);
            var battlePassEvent = await gameEventService.GetMainBattlePassEvent();
            if (battlePassEvent == null)
            {
                logger.LogError("GetArenaLeaderboard no currently running battle pass events");
            }
            // Ranks are assigned in list order by the projection below, starting at 1, so ties in
            // score still get distinct ranks decided by ChangeTime.
            var rank = 1;

            // IsGolden reads as (battle pass exists and matches the player's last premium pass) OR
            // VIP, because && binds tighter than ||; with no running battle pass, only VIP can
            // make a row golden.
            var hallOfWar = arenas.Select(x => new ArenaLeaderboardCloudData()
                {
                    AccountId = x.Arena.AccountId,
                    AccountName = x.Nickname,
                    EventId = x.Arena.EventId,
                    LeaderboardScore = x.Arena.LeaderboardScore,
                    Rank = rank++,
                    ChangeTime = x.Arena.ChangeTime,
                    IsGolden = battlePassEvent != null && battlePassEvent.EventID == x.LastPremiumBattlePassId || x.HasVIPSubscription,
                    IsPremium = x.Arena.IsPremium
                }).ToList();

            // Index is zero-based, so rank is userIndex + 1.
            int userIndex = hallOfWar.FindLastIndex(x => x.AccountId == accountId);
            // aboveCount is how many rows precede the player in the second block; belowCount caps
            // both the top block and the second block's length at 10.
            var aboveCount = Math.Min(8, hallOfWar.Count);
            var belowCount = Math.Min(10, hallOfWar.Count);

            var ret = new List<ArenaLeaderboardCloudData>();

            ret.AddRange(hallOfWar.GetRange(0, belowCount));

            // The second block is only built when the player is not already inside the top ten
            // shown.
            if (userIndex < 0 || userIndex >= belowCount)
            {
                List<ArenaLeaderboardCloudData> userRanks = null;
                if (userIndex >= 0)
                {
                    // Starts eight rows above the player and takes at most ten rows. Example: 50
                    // entries, player at index 30: start 22, length Min(10, 50 - 30 + 8 = 28) =
                    // 10, giving indexes 22 to 31, i.e. ranks 23 to 32 with the player at rank 31.
                    // Since userIndex is at least 10 here, the start is never negative.
                    userRanks = hallOfWar.GetRange(userIndex - aboveCount, Math.Min(belowCount, hallOfWar.Count - userIndex + aboveCount));
                }
                else
                {
                    // A player not on the board instead gets the last eight rows, or every row
                    // when fewer than eight exist.
                    userRanks = hallOfWar.GetRange(hallOfWar.Count - aboveCount, aboveCount);
                }

                if (userRanks != null)
                {
                    foreach (var item in userRanks)
                    {
                        // Skips rows already taken into the top block, which happens when the
                        // board is small; with ten or fewer rows, the fallback range repeats the
                        // whole top block and adds nothing.
                        if (!ret.Contains(item))
                        {
                            ret.Add(item);
                        }
                    }
                }
            }

            if (ret.Count > 0)
            {
                var accountIds = ret.Select(x => x.AccountId).ToList();
                // One query fetches the selected loadouts of all shown members, instead of one
                // query per member.
                var selectedLoadouts = await dbContext.AccountLoadouts.Where(x => accountIds.Contains(x.AccountId) && x.IsSelected).ToListAsync();

                foreach (var member in ret)
                {
                    var loadout = selectedLoadouts.FirstOrDefault(x => x.AccountId == member.AccountId);

                    // Members with no selected loadout get an empty loadout object rather than
                    // null.
                    member.LoadOut = loadout != null ? new Dto.Player.AccountLoadoutDto(loadout) : new Dto.Player.AccountLoadoutDto();
                }
            }

            var memberCount = await GetLeaderboardMemberCount(eventId, isPremium);

            return new ArenaLeaderboard
            {
                Lederboard = ret,
                MemberCount = memberCount
            };
        }


        /// <summary>
        /// Pays out every ended arena board that still has unrewarded entries. Each entry's rank is
        /// its position in the full ranking, banned entries included. An entry whose rank falls in
        /// a reward tier of the event's pool gets a queued store transaction. Entries in no tier
        /// are marked rewarded with nothing queued. An exception while processing a board logs and
        /// ends the whole run, so the remaining boards wait for a later call.
        /// </summary>
        public async Task DistributeArenaRewards(WorkerState workerState, int RewardLagSecs)
        {
            foreach (var notRewardedArena in await GetRewardableArenas())
            {
                var leaderboard = await GetArenaLeaderboard(notRewardedArena.EventId, notRewardedArena.IsPremium);
                // Pool id is 0 when the event setup is missing or not a number, and then only
                // tiers whose PoolID is 0 can match.
                var poolId = await GetArenaPoolId(notRewardedArena.EventId, notRewardedArena.IsPremium);

                var arenaLeaderboardDatas = await gameDataService.GetArenaLeaderboard();

                var size = leaderboard.Count;

                // The top three names go into every end-of-arena inbox message for this board; "-"
                // fills positions the board does not have.
                var name1 = size > 0 ? leaderboard[0].Nickname : "-";
                var name2 = size > 1 ? leaderboard[1].Nickname : "-";
                var name3 = size > 2 ? leaderboard[2].Nickname : "-";

                try
                {
                    var rank = 1;
                    var hasChanges = false;
                    var accIds = leaderboard.Select(x => x.Arena.AccountId);
                    // Guest status is read in one query for the whole board and passed to the
                    // reward queue per entry.
                    var guestUserIds = await dbContext.PlayerAccounts.Where(x => accIds.Contains(x.AccountId) && x.IsGuest).Select(x => x.AccountId).ToListAsync();
                    var guestUsers = guestUserIds.ToHashSet();

                    foreach (var accountArena in leaderboard)
                    {
                        if (!accountArena.Arena.IsRewarded)
                        {
                            // A tier matches when MinRank <= rank <= MaxRank. Example: a tier 4 to
                            // 10 matches rank 7, but not rank 11. The first matching tier in the
                            // game data order wins if tiers overlap.
                            var arenaLeaderboardData = arenaLeaderboardDatas.FirstOrDefault(x => x.PoolID == poolId && x.MinRank <= rank && !(x.MaxRank < rank));

                            // Flags are set before queueing so that entries in no tier end up
                            // handled too; the error branch below reverts them.
                            accountArena.Arena.IsRewarded = true;
                            accountArena.Arena.IsRewardShowed = true;

                            if (arenaLeaderboardData != null)
                            {
                                // The event id, rank and premium flag are passed as transaction
                                // parameters, so the store record shows which board and position
                                // produced this reward.
                                var accountTransactionParams = new AccountTransactionParams(notRewardedArena.EventId, $"{rank}", $"{notRewardedArena.IsPremium}");
                                var transaction = new StoreServiceDto(
                                    accountArena.Arena.AccountId,
                                    null,
                                    $"Arena leaderboard reward rank: {rank}",
                                    EnumTransactionType.ArenaLeaderboardReward,
                                    EnumPlatform.All,
                                    accountTransactionParams,
                                    false);

                                // Exactly one roll of the tier's reward pool is granted.
                                transaction.RewardPools.Add(new StoreServiceDto.RewardPool(arenaLeaderboardData.RewardPoolID, 1));

                                // Thresholds are cumulative: rank 4 scores every counter from
                                // top005 through top500, nine in all, while rank 1 scores all
                                // thirteen.
                                if (rank <= 1) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top001", 1);
                                if (rank <= 2) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top002", 1);
                                if (rank <= 3) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top003", 1);
                                if (rank <= 5) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top005", 1);
                                if (rank <= 10) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top010", 1);
                                if (rank <= 15) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top015", 1);
                                if (rank <= 20) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top020", 1);
                                if (rank <= 25) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top025", 1);
                                if (rank <= 30) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top030", 1);
                                if (rank <= 50) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top050", 1);
                                if (rank <= 100) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top100", 1);
                                if (rank <= 250) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top250", 1);
                                if (rank <= 500) transaction.MissionParameters.AddScore("meta_arena_leaderboard_top500", 1);

                                var isGuest = guestUsers.Contains(accountArena.Arena.AccountId);
                                // The reward goes through the store's queue, with RewardLagSecs
                                // and guest status passed along, instead of being granted
                                // directly; on success its row is added to RewardsQueue and saved
                                // with the entry's flags.
                                var queue = await storeService.GetRewardToQueue(transaction, notRewardedArena.EventId, RewardLagSecs, isGuest, rank: rank);
                                if (queue.IsError())
                                {
                                    // A failed queue is logged and the entry is left unrewarded,
                                    // so a later run retries it.
                                    logger.LogError($"DistributeArenaRewards arena failed\n event {notRewardedArena.EventId} for user {accountArena.Arena.AccountId} at rank:{rank} ");
                                    accountArena.Arena.IsRewarded = false;
                                    accountArena.Arena.IsRewardShowed = false;
                                }
                                else
                                {
                                    dbContext.RewardsQueue.Add(queue.Data);
                                }

                                // Saving per entry keeps earlier entries' rewards and flags
                                // written even if a later entry throws and ends the run.
                                await dbContext.SaveChangesAsync();

                                hasChanges = true;
                            }

                            // The message is sent once, when the entry is rewarded; an entry whose
                            // reward failed to queue gets it on the run that queues the reward.
                            if (accountArena.Arena.IsRewarded)
                                await inboxService.SendArenaEndedMessage(accountArena.Arena.AccountId, arenaLeaderboardData, rank, name1, name2, name3);
                        }

                        // Rank advances for every entry, including already rewarded and banned
                        // ones, so positions match the full ranking.
                        rank++;

                        if (hasChanges)
                        {
                            // Once any reward has been attempted on a board, the status stays set
                            // for the rest of that board's entries.
                            workerState.Status = 10;
                        }
                    }
                }
                catch (Exception)
                {
                    logger.LogError("DistributeArenaRewards exception\n event " + notRewardedArena.EventId);
                    return;
                }
            }

            // Writes flags set on no-tier entries after the last per-entry save.
            await dbContext.SaveChangesAsync();
        }


        /// <summary>
        /// Reports the final rank of a player in an ended arena and marks it as shown; no items are
        /// granted here, so InventoryChanges is always empty. It rejects unknown events, missing
        /// entries, entries already shown and events still running, in that order.
        /// </summary>
        public async Task<CollectArenaLeaderboardRewardResponse> CollectArenaLeaderboardReward(string accountId, string eventId)
        {
            var eventData = await gameEventService.GetArena(eventId);

            if (eventData == null)
            {
                logger.LogError("CollectArenaLeaderboardReward cannot find enabled arena with this eventId: " + eventId);

                return new CollectArenaLeaderboardRewardResponse { ErrorCode = "SR_EventNotFound" };
            }

            var arena = await dbContext.AccountArenas.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);

            if (arena == null)
            {
                logger.LogWarning("CollectArenaLeaderboardReward cannot find arena for user " + accountId + " with eventId " + eventId);

                return new CollectArenaLeaderboardRewardResponse { ErrorCode = "SR_ArenaUserNotFound" };
            }

            // Entries handled by DistributeArenaRewards or marked during ban handling already have
            // IsRewardShowed set and stop here.
            if (arena.IsRewardShowed)
            {
                logger.LogWarning($"CollectArenaLeaderboardReward tried to collect a rewarded arena: {arena.Id}");
                return new CollectArenaLeaderboardRewardResponse { ErrorCode = "SR_ArenaNotFound" };
            }

            var now = DateTime.UtcNow;

            if (!eventData.IsEnded(now))
            {
                logger.LogWarning($"CollectArenaLeaderboardReward tried to collect from running arena: {arena.Id}");
                return new CollectArenaLeaderboardRewardResponse { ErrorCode = "SR_ArenaNotFinished" };
            }

            // The player's own row is always inside this view when they are ranked at all, because
            // the view adds a window around the player.
            var leaderboard = await GetArenaLeaderboard(accountId, eventId, arena.IsPremium);

            var userRank = leaderboard.Lederboard.FirstOrDefault(x => x.AccountId == accountId);
            // A normal-board entry with zero score is not ranked and ends here, even though its
            // account entry exists.
            if (userRank == null)
            {
                return new CollectArenaLeaderboardRewardResponse { ErrorCode = "SR_ArenaUserNotFound" };
            }

            arena.IsRewardShowed = true;

            await dbContext.SaveChangesAsync();

            return new CollectArenaLeaderboardRewardResponse
            {
                ArenaCloudData = arena.CreateArenaCloudData(),
                InventoryChanges = new InventoryChanges(),
                Rank = userRank.Rank
            };
        }


        /// <summary>
        /// Removes the most recent battle (highest BattleId) of this character in this account's
        /// arena on the given day; it does nothing beyond logging if the account has no arena
        /// entry, and nothing at all if no battle matches.
        /// </summary>
        public async Task DeleteLastArenaBattle(string accountId, string eventId, string characterId, DateTime dateTime)
        {
            var arena = await dbContext.AccountArenas.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);
            if (arena == null)
            {
                logger.LogError($"DeleteLastArenaBattle arena was not found\nevent {eventId} for user {accountId} ");
                return;
            }

            // Only the calendar day of dateTime matters, so any time on the same day finds the
            // same battles.
            var battle = await dbContext.ArenaBattles.Where(x => x.ArenaId == arena.Id && x.CharacterId == characterId && x.Date == DateOnly.FromDateTime(dateTime))
                                                     .OrderByDescending(x => x.BattleId).FirstOrDefaultAsync();

            if (battle != null)
            {
                dbContext.ArenaBattles.Remove(battle);
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Writes match results into the latest battle of this character for the arena and day,
        /// using the same lookup as DeleteLastArenaBattle. No save happens here, so the new values
        /// reach the database only through a later SaveChangesAsync on the same context.
        /// </summary>
        public async Task<BaseResponse<ArenaBattle>> UpdateArenaBattle(string accountId, string eventId, string characterId, DateTime dateTime, MatchResult matchResult, int trophy, int crown, int score)
        {
            var arena = await dbContext.AccountArenas.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);

            if (arena == null)
            {
                logger.LogError("UpdateArenaBattle arena was not found\nevent " + eventId + " for user " + accountId);
                return new BaseResponse<ArenaBattle> { ErrorCode = "SR_ArenaUserNotFound" };
            }

            var battle = await dbContext.ArenaBattles.Where(x => x.ArenaId == arena.Id && x.CharacterId == characterId && x.Date == DateOnly.FromDateTime(dateTime))
                                                     .OrderByDescending(x => x.BattleId).FirstOrDefaultAsync();

            if (battle == null)
            {
                logger.LogError("Arena battle not found for update accountId: " + accountId + " - eventId: " + eventId);
                return new BaseResponse<ArenaBattle> { ErrorCode = "SR_ArenaNotFound" };
            }

            battle.Score = score;
            battle.Trophies = trophy;
            battle.Crown = crown;
            battle.MatchResult = (int)matchResult;

            return new BaseResponse<ArenaBattle> { };
        }

        /// <summary>
        /// Starts a new battle record for a character in a running arena, after enforcing the daily
        /// match limit and, for borrowed characters, the per-borrow-type daily limit. The account's
        /// arena entry is created if missing and written by the final save.
        /// </summary>
        public async Task<BaseResponse<ArenaBattle>> AddArenaBattle(string accountId, string eventId, Character character, int characterBorrowType, DateTime dateTime)
        {
            var eventData = await gameEventService.GetArena(eventId);

            if (eventData == null)
            {
                logger.LogError("AddArenaBattle arena  was not found \nevent " + eventId + " ");
                return new BaseResponse<ArenaBattle> { ErrorCode = "SR_ArenaNotFound" };
            }

            var arena = await dbContext.AccountArenas.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);

            if (arena == null)
            {
                arena = AccountArena.CreateArena(accountId, eventId);
                dbContext.AccountArenas.Add(arena);
            }

            // Running is checked against the battle's own time, not the current clock.
            if (!eventData.IsRunning(dateTime))
            {
                logger.LogError("AddArenaBattle tried to add not running arena\nevent " + eventId);
                return new BaseResponse<ArenaBattle> { ErrorCode = "SR_EventNotRunning" };
            }

            // Ladder 0 is treated as ladder 1 before the rank check; this changes the passed
            // character object.
            if (character.ArenaLadderId == 0)
            {
                character.ArenaLadderId = 1;
            }

            var ranks = await gameDataService.GetArenaNFTRanks();
            if (ranks.FirstOrDefault(x => x.RankIndex == character.ArenaLadderId) == null)
            {
                logger.LogError($"AddArenaBattle arena rank doesnt exist with index {character.ArenaLadderId}");
                return new BaseResponse<ArenaBattle> { ErrorCode = "SR_DataOrServiceError" };
            }

            var date = DateOnly.FromDateTime(dateTime);
            // Loads every battle of this character on that day across all arenas, not only this
            // account's.
            var dailyLog = await dbContext.ArenaBattles.Where(x => x.CharacterId == character.InternalId && x.Date == date).Select(x => new { x.ArenaId, x.BattleId }).ToListAsync();
            // BattleId numbers battles per arena and day, so the highest one is this arena's run
            // count; it is 0 when there are none.
            var dailyRunCount = dailyLog.Where(x => x.ArenaId == arena.Id).Max(x => (int?)x.BattleId);
            var runCount = dailyRunCount ?? 0;
            var constants = await gameDataService.GetConstants();
            // When this account borrowed the character under a lending offer that is lent or
            // finished, battles in other accounts' arenas are dropped from the count, so the
            // borrower is limited only by its own runs.
            if (await dbContext.CharacterBorrow.Include(x => x.Lendign).FirstOrDefaultAsync(x => x.AccountId == accountId && x.Lendign.NftId == character.InternalId && (x.Lendign.State == (int)VerkoSdk.EnumLendingOfferState.Lended || x.Lendign.State == (int)VerkoSdk.EnumLendingOfferState.Finished)) != null)
            {
                dailyLog = dailyLog.Where(x => x.ArenaId == arena.Id).ToList();
            }

            // Example with a daily limit of 5: three own runs here plus two in another arena gives
            // Max(3, 5) = 5 and blocks the battle; if the character is borrowed, the count is
            // Max(3, 3) = 3, and the new battle gets BattleId 4.
            if (Math.Max(runCount, dailyLog.Count) >= constants["arena_royale_daily_match_count"])
            {
                return new BaseResponse<ArenaBattle> { ErrorCode = "SR_ArenaNotFound" };
            }

            if (characterBorrowType != Constants.CHARACTER_BORROWTYPE_OWN)
            {
                // Counts this account's battles of the same borrow type on that day across all its
                // arenas, whatever character was used.
                var borrowBattles = await dbContext.ArenaBattles.Where(x => x.CharacterBorrowType == characterBorrowType && x.Date == date && x.Arena.AccountId == accountId).Select(x => new { x.ArenaId, x.BattleId }).ToListAsync();

                if (characterBorrowType == Constants.CHARACTER_BORROWTYPE_PUBLIC)
                {
                    var maxPlayCountInfo = await gameDataService.GetEventSetup(eventId, "event_arenaroyale_public_borrow_maxplaycount");
                    int maxPlayCount;

                    // A missing or non-numeric setup means no cap for public borrows.
                    if (maxPlayCountInfo != null && int.TryParse(maxPlayCountInfo.StatValue, out maxPlayCount))
                    {
                        if (borrowBattles.Count >= maxPlayCount)
                        {
                            return new BaseResponse<ArenaBattle> { ErrorCode = "SR_MaxArenaDailyMatchesPlayed" };
                        }
                    }
                }

                if (characterBorrowType == Constants.CHARACTER_BORROWTYPE_DIRECT)
                {
                    var maxPlayCountInfo = await gameDataService.GetEventSetup(eventId, "event_arenaroyale_direct_borrow_maxplaycount");
                    int maxPlayCount;

                    // A missing or non-numeric setup means no cap for direct borrows.
                    if (maxPlayCountInfo != null && int.TryParse(maxPlayCountInfo.StatValue, out maxPlayCount))
                    {
                        if (borrowBattles.Count >= maxPlayCount)
                        {
                            return new BaseResponse<ArenaBattle> { ErrorCode = "SR_MaxArenaDailyMatchesPlayed" };
                        }
                    }
                }

            }

            var battle = new ArenaBattle()
            {
                Arena = arena,
                BattleId = runCount + 1,
                ChangeTime = dateTime,
                CharacterId = character.InternalId,
                Date = date,
                Score = 0,
                Trophies = 0,
                Crown = 0,
                MatchResult = (int)MatchResult.None,
                CharacterBorrowType = characterBorrowType,
            };

            dbContext.ArenaBattles.Add(battle);

            await dbContext.SaveChangesAsync();

            return new BaseResponse<ArenaBattle>()
            {
                Data = battle
            };

        }

        /// <summary>
        /// Adds score to the account's running total for the event, creating the entry if needed; a
        /// negative score lowers the total. A normal entry only shows on the leaderboard while the
        /// total is above zero.
        /// </summary>
        public async Task ApplyLeaderboardScore(string accountId, string eventId, int score)
        {
            var arena = await dbContext.AccountArenas.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);

            if (arena == null)
            {
                arena = AccountArena.CreateArena(accountId, eventId);
                dbContext.AccountArenas.Add(arena);
            }

            arena.LeaderboardScore += score;

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Picks the reward pool for a board from the event setup, with a separate key for premium
        /// boards; it returns 0 when the setup is absent or not an integer.
        /// </summary>
        private async ValueTask<int> GetArenaPoolId(string eventId, bool isPremium)
        {
            EventCalendar.Setup poolSetup;
            if(isPremium)
            {
                poolSetup = await gameDataService.GetEventSetup(eventId, "event_arenaroyale_premium_leaderboardPoolID");
            }
            else
            {
                poolSetup = await gameDataService.GetEventSetup(eventId, "event_arenaroyale_leaderboardPoolID");
            }

            if(poolSetup == null)
            {
                return 0;
            }

            if(int.TryParse(poolSetup.StatValue, out var id))
            {
                return id;
            }
            return 0;
        }

        /// <summary>
        /// Makes the account's arena entry premium after checking the event's premium player limit
        /// and charging the price through StoreService. The premium flag is set and saved only
        /// after both the price check and the resource change succeed.
        /// </summary>
        public async Task<BuyPremiumArenaResponse> BuyPremiumArena(string accountId, BuyPremiumArenaRequest args, EnumPlatform enumPlatform, string userIp)
        {
           
            var arena = await dbContext.AccountArenas.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == args.EventID);

            if (arena == null)
            {
                arena = AccountArena.CreateArena(accountId, args.EventID);
                dbContext.AccountArenas.Add(arena);
            }

            if (arena.IsPremium)
            {
                return new BuyPremiumArenaResponse { ErrorCode = "SR_ArenaAlreadyPremium" };
            }

            var setups = await gameDataService.GetEventSetups(args.EventID);

            var pricePoolId = setups.Data.FirstOrDefault(x => x.StatType == "event_arenaroyale_premium_pricePoolID");
            var playerLimit = setups.Data.FirstOrDefault(x => x.StatType == "event_arenaroyale_premium_playerLimit");

            int playerLimitValue;
            // A missing setup or a null or non-numeric value all fail TryParse, so the purchase is
            // refused rather than allowed without a limit.
            if (!int.TryParse(playerLimit?.StatValue, out playerLimitValue))
            {
                return new BuyPremiumArenaResponse { ErrorCode = "SR_GameDataMissingError" };
            }

            // Counts existing premium entries; the buyer is not yet premium, so a limit of 100
            // allows the purchase while 99 are in.
            var currentPlayerCount = await GetLeaderboardMemberCount(args.EventID, true);

            if (currentPlayerCount >= playerLimitValue)
            {
                return new BuyPremiumArenaResponse { ErrorCode = "SR_ArenaLimitReached" };
            }

            // May be null when the event defines no price pool; it is passed to the price check as
            // is.
            var poolId = pricePoolId?.StatValue;

            AccountTransactionParams accountTransactionParams = new AccountTransactionParams(args.EventID);

            var dto = new StoreServiceDto(
                accountId,
                null,
                "Buy premium arena (" + args.EventID + ")",
                EnumTransactionType.BuyPremiumArena,
                enumPlatform,
                accountTransactionParams,
                false);

            // The price is checked first, and only then are the user's resources changed, so a
            // rejected price leaves inventory untouched.
            var priceCheck = await storeService.ManageStoreServicePrice(dto, args.Price, poolId, enumPlatform, userIp);
            if (priceCheck.IsError())
            {
                return new BuyPremiumArenaResponse { ErrorCode = priceCheck.ErrorCode, MessageParameters = priceCheck.MessageParameters };
            }

            var storeResult = await storeService.ManageUserResources(dto);
            if (storeResult.IsError())
            {
                return new BuyPremiumArenaResponse { ErrorCode = storeResult.ErrorCode, MessageParameters = storeResult.MessageParameters };
            }

            arena.IsPremium = true;

            await dbContext.SaveChangesAsync();

            return new BuyPremiumArenaResponse { Arena = arena.CreateArenaCloudData(), InventoryChanges = storeResult.Data };
        }
    }
}
