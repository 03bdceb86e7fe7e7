/*
 * Tracks each account's mission progress in four areas: mission events, battle pass daily
 * missions, challenge events and character mastery. AddMissionScore sends one set of scores to a
 * handler for each area and merges the InventoryChanges they return. Static definitions (events,
 * event setups, mission data, mastery tables) come from gameDataService. Per-account rows are read
 * and written through the one GameContext that all methods share. Eligibility is gated by the
 * account's "CareerPoints" item. ClaimMasteryBadge checks mastery missions, raises the mastery
 * level, and then sends the new level back through AddMissionScore.
 */
using Common.Abstraction.Services;
using Common.Data.Entities.GameContext;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.GameData;
using static Common.Dto.GameData.Characters;
using static Common.Dto.GameData.Mission;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using VerkoSdk;
using WelsaLor.Data;

namespace Common.Services
{
    /// <summary>
    /// Every method uses the same injected GameContext, so a SaveChangesAsync call anywhere writes
    /// every tracked change made so far, including rows added by helpers that do not save
    /// themselves.
    /// </summary>
    public class MissionService
    {
        private readonly IGameDataService gameDataService;
        private readonly ILogger<MissionService> logger;
        private readonly GameContext dbContext;

        public MissionService( IGameDataService gameDataService, ILogger<MissionService> logger, GameContext dbContext)
        {
            this.gameDataService = gameDataService;
            this.logger = logger;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Wraps a single score in a new MissionParameters. For example, ("ingame_win_match", 1)
        /// becomes one MissionScore and goes through the full four-handler merge below.
        /// </summary>
        public async Task<InventoryChanges> AddMissionScore(string accountId, string missionType, int score)
        {
            MissionParameters missionParameters = new MissionParameters();

            missionParameters.AddScore(missionType, score);

            return await AddMissionScore(accountId, missionParameters);
        }

        /// <summary>
        /// Mission event, battle pass daily, challenge event and character mastery mission scores
        /// are applied in order, and their changes are merged into one result.
        /// </summary>
        public async Task<InventoryChanges> AddMissionScore(string accountId, MissionParameters missionParameters)
        {
            InventoryChanges ret = new InventoryChanges();

            // Each handler is awaited before the next one starts, because a DbContext cannot run
            // overlapping operations. A later handler also sees entities an earlier one changed.
            ret.Add(await AddMissionEventScore(accountId, missionParameters));
            ret.Add(await AddBattlePassDailyMissionEventScore(accountId, missionParameters));
            ret.Add(await AddChallengeEventScore(accountId, missionParameters));
            ret.Add(await AddCharacterMasteryMissionScore(accountId, missionParameters));

            return ret;
        }

        #region Player Meta

        /// <summary>
        /// Returns the quantity of the account's "CareerPoints" item, or 0 (the decimal default)
        /// when the account has no such row. Callers cast the value to int, so fractions are
        /// dropped.
        /// </summary>
        private async Task<decimal> GetCareerPoints(string userId)
        {
            return await dbContext.AccountItems.Where(x => x.AccountId == userId && x.ItemId == "CareerPoints").Select(x => x.Quantity).FirstOrDefaultAsync();
        }

        #endregion

        #region Character Masteries

        /// <summary>
        /// Unlike GetOrCreateCharacterMasteryMission, this saves a new row at once. A new mastery
        /// starts at level 1.
        /// </summary>
        private async Task<CharacterMastery?> GetOrCreateCharacterMastery(string accountId, string characterId)
        {
            CharacterMastery? ret = await dbContext.CharacterMastery.Where(x => x.AccountId == accountId && x.CharacterId == characterId).FirstOrDefaultAsync();
            if (ret == null)
            {
                ret = new CharacterMastery();
                ret.CharacterId = characterId;
                ret.AccountId = accountId;
                ret.MasteryLevel = 1;
                ret.ChangedUTC = DateTime.UtcNow;

                dbContext.CharacterMastery.Add(ret);

                await dbContext.SaveChangesAsync();
            }

            return ret;
        }

        public async Task<List<CharacterMasteryCloudData>> GetCharacterMasteries(string accountId)
        {
            return await dbContext.CharacterMastery.Where(x => x.AccountId == accountId).Select(x => x.CreateCloudData()).ToListAsync();
        }        

        #endregion

        #region Character Mastery Missions

        /// <summary>
        /// characterIds stays a deferred sequence that EF turns into a membership test in the
        /// query. An empty character list yields an empty result.
        /// </summary>
        public async Task<List<CharacterMasteryMissionCloudData>> GetCharacterMasteryMissions(string accountId, List<VerkoSdk.VerkoClient.NFTCharacterData> characters)
        {
            var characterIds = characters.Select(x => x.Id);

            return await dbContext.CharacterMasteryMissions.Where(x => x.AccountId == accountId && characterIds.Contains(x.CharacterId)).Select(x => x.CreateCloudData()).ToListAsync();
        }

        /// <summary>
        /// Returns tracked entities rather than cloud data, so ClaimMasteryBadge can read each
        /// row's Score directly.
        /// </summary>
        public async Task<List<CharacterMasteryMission>> GetCharacterMasteryMissions(string accountId, string? characterId)
        {
            return await dbContext.CharacterMasteryMissions.Where(x => x.AccountId == accountId && x.CharacterId == characterId).ToListAsync();
        }

        /// <summary>
        /// A new row is only added to the context, not saved. It reaches the database at the
        /// caller's SaveChangesAsync, which is the one at the end of
        /// AddCharacterMasteryMissionScore.
        /// </summary>
        public async Task<CharacterMasteryMission?> GetOrCreateCharacterMasteryMission(string accountId, string characterId, string missionId)
        {
            CharacterMasteryMission? ret = await dbContext.CharacterMasteryMissions.Where(x => x.AccountId == accountId && x.CharacterId == characterId && x.MissionID == missionId).FirstOrDefaultAsync();
            if (ret == null)
            {
                ret = new CharacterMasteryMission();
                ret.AccountId = accountId;
                ret.CharacterId = characterId;
                ret.MissionID = missionId;
                ret.Score = 0;
                ret.ChangedUTC = DateTime.UtcNow;

                dbContext.CharacterMasteryMissions.Add(ret);
            }

            return ret;
        }

        /// <summary>
        /// Scores count only when an NFT character is supplied. Mastery table entries are picked by
        /// the character's type (CharacterInfo.ID), the account's current mastery level and
        /// LevelReq. Each nonzero score whose type matches an entry's mission and passes IsGood
        /// then updates that entry's mission row.
        /// </summary>
        private async Task<InventoryChanges> AddCharacterMasteryMissionScore(string accountId, MissionParameters missionParameters)
        {
            InventoryChanges ret = new InventoryChanges();
            if (missionParameters == null)
            {
                return ret;
            }

            if (missionParameters.NFTCharacter == null)
            {
                return ret;
            }

            string characterId = missionParameters.NFTCharacter.Id;

            CharacterMastery? mastery = await GetOrCreateCharacterMastery(accountId, characterId);
            // Once a character is present, the mastery's cloud data is in the result even if no
            // mission changes.
            ret.Add(mastery.CreateCloudData());

            // Example: mastery level 2 and NFT level 5 keep entries with Level 2 and LevelReq of 5
            // or less. An entry with LevelReq 6 is skipped until the NFT levels up.
            var characterMasteryDatas = (await gameDataService.GetCharacterMasteries()).Where(x => x.CharacterType == missionParameters.CharacterInfo.ID && x.Level == mastery.MasteryLevel && x.LevelReq <= missionParameters.NFTCharacter.Level).ToList();
            if(characterMasteryDatas == null || characterMasteryDatas.Count == 0)
            {
                return ret;
            }

            var missionDatas = await gameDataService.GetMissionDatas();

            foreach (var characterMasteryData in characterMasteryDatas)
            {
                foreach (var missionScore in missionParameters.MissionScores)
                {
                    if (missionScore.Score != 0)
                    {
                        var missionData = missionDatas.FirstOrDefault(x => x.MissionID == characterMasteryData.MissionID);
                        // A score applies only to the entry whose mission type matches. IsGood on
                        // the parameters decides whether the match conditions of the mission
                        // definition are met.
                        if (missionScore.MissionType == missionData.MissionTypeID && missionParameters.IsGood(missionData))
                        {
                            CharacterMasteryMission? masteryMission = await GetOrCreateCharacterMasteryMission(accountId, characterId, characterMasteryData.MissionID);
                            // How the old and added scores combine is decided by the mission
                            // definition's CalculateScore.
                            masteryMission.Score = missionData.CalculateScore(masteryMission.Score, missionScore.Score);
                            masteryMission.ChangedUTC = DateTime.UtcNow;

                            ret.Add(masteryMission.CreateCloudData());
                        }
                    }
                }
            }

            await dbContext.SaveChangesAsync();

            return ret;
        }

        /// <summary>
        /// Raises the mastery level by exactly one, and only when every relevant entry of the
        /// current level has a mission definition and a mission row whose score IsCompleted
        /// accepts. Otherwise the same error code is returned and the level is unchanged, although
        /// a new mastery row may already have been saved.
        /// </summary>
        public async Task<ClaimMasteryBadgeResponse> ClaimMasteryBadge(string accountId, string characterId)
        {
            CharacterMastery? characterMastery = await GetOrCreateCharacterMastery(accountId, characterId);

            if (characterMastery == null)
            {
                return new ClaimMasteryBadgeResponse()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var characterMasteryMissions = await GetCharacterMasteryMissions(accountId, characterId);

            // Mission rows are made only for the character's own type, so their missions tell
            // which type's entries of the current level have to be done. Without rows, every entry
            // of the level counts, and the first one without a row refuses the claim.
            var allMasteryDatas = await gameDataService.GetCharacterMasteries();
            // Example: the account has rows for missions M1 and M2, and the table lists M1 under
            // type A. The result is then [A], and duplicate types do no harm to the Contains test
            // below.
            var characterTypes = allMasteryDatas.Where(x => characterMasteryMissions.Any(m => m.MissionID == x.MissionID)).Select(x => x.CharacterType).ToList();
            // Only Level is checked here. LevelReq, which gates scoring, is not applied to the
            // claim.
            var characterMasteryDatas = allMasteryDatas.Where(x => x.Level == characterMastery.MasteryLevel && (characterTypes.Count == 0 || characterTypes.Contains(x.CharacterType)));
            if (characterMasteryDatas == null)
            {
                return new ClaimMasteryBadgeResponse()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var missionDatas = await gameDataService.GetMissionDatas();

            // The loop returns on the first failing entry. If no entry matches the level, the loop
            // runs zero times and the claim goes ahead.
            foreach (var masteryData in characterMasteryDatas)
            {
                var missionData = missionDatas.FirstOrDefault(x => x.MissionID == masteryData.MissionID);
                var characterMasteryMission = characterMasteryMissions.FirstOrDefault(x => x.MissionID == masteryData.MissionID);

                if (missionData == null || characterMasteryMission == null)
                {
                    return new ClaimMasteryBadgeResponse()
                    {
                        ErrorCode = "SR_DataOrServiceError"
                    };
                }

                if (!missionData.IsCompleted(characterMasteryMission.Score))
                {
                    return new ClaimMasteryBadgeResponse()
                    {
                        ErrorCode = "SR_DataOrServiceError"
                    };
                }
            }

            // The level is saved before the follow-up scoring, so the handlers that
            // AddMissionScore runs see the new level.
            characterMastery.MasteryLevel++;
            await dbContext.SaveChangesAsync();

            MissionParameters missionParameters = new MissionParameters();
            // The new level itself is the score. For example, going from 3 to 4 sends 4 as
            // "meta_character_mastery_level", and any mission of that type in events or mastery
            // tables can progress from it.
            missionParameters.AddScore("meta_character_mastery_level", characterMastery.MasteryLevel);
            var inventoryChanges = await AddMissionScore(accountId, missionParameters);

            return new ClaimMasteryBadgeResponse()
            {
                CharacterMastery = characterMastery.CreateCloudData(),
                InventoryChanges = inventoryChanges
            };
        }

        #endregion

        #region Challenge Event

        /// <summary>
        /// Keeps only enabled events of type "ChallengeEvent" that are running at the current UTC
        /// time.
        /// </summary>
        public async Task<List<EventCalendar>> GetActualChallengeEventDatas()
        {
            DateTime serverTime = DateTime.UtcNow;

            return (await gameDataService.GetEvents()).Where(x => x.IsRunning(serverTime) && x.EventType == "ChallengeEvent" && x.IsEnabled).ToList();
        }

        /// <summary>
        /// Returns null when the account has no row for the event. The challenge handler never
        /// creates rows, so only accounts that already have one are counted.
        /// </summary>
        public async Task<ChallengeEvent?> GetChallengeEvent(string accountId, string eventId)
        {
            return await dbContext.ChallengeEvents.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == eventId);
        }

        /// <summary>
        /// Only the first "ingame_win_match" score is used. A positive score adds one to Score, and
        /// zero or less adds one to Losses, whatever the size. For example, a score of 3 still adds
        /// 1. With no such score, null is returned.
        /// </summary>
        private async Task<InventoryChanges> AddChallengeEventScore(string accountId, MissionParameters missionParameters)
        {
            MissionScore? missionScore = missionParameters.MissionScores.FirstOrDefault(x => x.MissionType == "ingame_win_match");
            if (missionScore == null)
            {
                return null;
            }

            InventoryChanges ret = new InventoryChanges();

            var eventDatas = await GetActualChallengeEventDatas();
            if (eventDatas != null)
            {
                decimal careerPoints = await GetCareerPoints(accountId);

                foreach(var eventData in eventDatas)
                {
                    // Events that need more career XP than the account holds are skipped for this
                    // account.
                    if (eventData.MinCareerXP > careerPoints)
                    {
                        continue;
                    }

                    ChallengeEvent? dbChallengeEvent = await GetChallengeEvent(accountId, eventData.EventID);
                    if (dbChallengeEvent != null)
                    {
                        if (missionScore.Score > 0)
                        {
                            dbChallengeEvent.Score += 1;
                        }
                        else
                        {
                            dbChallengeEvent.Losses += 1;
                        }
                        dbChallengeEvent.ChangedUTC = DateTime.UtcNow;

                        ret.Add(dbChallengeEvent.CreateCloudData());

                        // Each event's row is saved inside the loop, not once at the end.
                        await dbContext.SaveChangesAsync();
                    }
                }                
            }

            return ret;
        }

        #endregion

        #region Mission Event

        /// <summary>
        /// Same filter as the challenge list, but for "MissionEvent".
        /// </summary>
        public async Task<List<EventCalendar>> GetActualMissionEventDatas()
        {
            DateTime serverTime = DateTime.UtcNow;

            return (await gameDataService.GetEvents()).Where(x => x.IsRunning(serverTime) && x.EventType == "MissionEvent" && x.IsEnabled).ToList();
        }

        public async Task<List<MissionEventCloudData>> GetMissionEvents(string accountId)
        {
            return await dbContext.MissionEvents.Where(x => x.AccountId == accountId).Select(x => x.CreateCloudData()).ToListAsync();
        }

        public async Task<List<MissionEventMissionCloudData>> GetMissionEventMissions(string accountId)
        {
            return await dbContext.MissionEventMissions.Where(x => x.AccountId == accountId).Select(x => x.CreateCloudData()).ToListAsync();
        }

        /// <summary>
        /// Saving a new row here also writes any other pending tracked changes, such as score edits
        /// made earlier in the same handler loop.
        /// </summary>
        public async Task<MissionEventMission?> GetOrCreateMissionEventMission(string accountId, string eventId, string missionId)
        {
            MissionEventMission? ret = await dbContext.MissionEventMissions.Where(x => x.AccountId == accountId && x.EventId == eventId && x.MissionID == missionId).FirstOrDefaultAsync();
            if (ret == null)
            {
                ret = new MissionEventMission();
                ret.EventId = eventId;
                ret.AccountId = accountId;
                ret.MissionID = missionId;
                ret.Score = 0;
                ret.ChangedUTC = DateTime.UtcNow;

                dbContext.MissionEventMissions.Add(ret);

                await dbContext.SaveChangesAsync();
            }

            return ret;
        }

        public async Task<MissionEvent?> GetMissionEvent(string accountId, string eventId)
        {
            return await dbContext.MissionEvents.Where(x => x.AccountId == accountId && x.EventId == eventId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// A new event row gets only its ids and a timestamp, and is saved at once so later lookups
        /// find it.
        /// </summary>
        public async Task<MissionEvent?> GetOrCreateMissionEvent(string accountId, string eventId)
        {
            MissionEvent? ret = await dbContext.MissionEvents.Where(x => x.AccountId == accountId && x.EventId == eventId).FirstOrDefaultAsync();
            if (ret == null)
            {
                ret = new MissionEvent();
                ret.EventId = eventId;
                ret.AccountId = accountId;
                ret.ChangedUTC = DateTime.UtcNow;

                dbContext.MissionEvents.Add(ret);

                await dbContext.SaveChangesAsync();
            }

            return ret;
        }

        /// <summary>
        /// For each running mission event that the account qualifies for by career points (and,
        /// when the event has one, by its parent event too), the missions of the event's configured
        /// category take matching scores. Events already rewarded are skipped. Missions already
        /// rewarded or completed are skipped. A child mission waits until its parent mission is
        /// rewarded.
        /// </summary>
        private async Task<InventoryChanges> AddMissionEventScore(string accountId, MissionParameters missionParameters)
        {
            InventoryChanges ret = new InventoryChanges();
            if (missionParameters == null)
            {
                return ret;
            }

            // The full event list is needed alongside the running ones because a parent event is
            // looked up here even when it is not itself running.
            var eventDatas = await gameDataService.GetEvents();
            var missionEventDatas = await GetActualMissionEventDatas();
            var missionDatas = await gameDataService.GetMissionDatas();

            bool found = false;
            decimal careerPoints = await GetCareerPoints(accountId);

            foreach (var missionEventData in missionEventDatas)
            {
                // HasCareerPoint takes an int, so for example 149.9 career points are tested as
                // 149.
                if (!missionEventData.HasCareerPoint((int)careerPoints))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(missionEventData.ParentEventID))  // case when a Mission event has multiple seasons, but all of them uses the points of a parent event
                {
                    var parentEventData = eventDatas.FirstOrDefault(x => x.EventID == missionEventData.ParentEventID);
                    // A missing parent event, or one the account does not qualify for, blocks the
                    // child event as well.
                    if (parentEventData == null || !parentEventData.HasCareerPoint((int)careerPoints))
                    {
                        continue;
                    }
                }

                EventCalendar.Setup? categorySetup = await gameDataService.GetEventSetup(missionEventData.EventID, "event_missions_missionCategory");
                if (categorySetup == null)
                {
                    // A misconfigured event is logged and skipped, and the other events are still
                    // processed.
                    logger.LogError("AddMissionEventScore - EventId: " + missionEventData.EventID + " - doesn't have setup for 'event_missions_missionCategory'");
                    continue;
                }

                string category = categorySetup.StatValue;
                var actualMissionDatas = missionDatas.Where(x => x.CategoryID == category).ToList();
                if (actualMissionDatas.Count == 0)
                {
                    continue;
                }

                // The event row is created and saved before any score matches, so a qualifying
                // event gets a row even when nothing progresses.
                MissionEvent dbMissionEvent = await GetOrCreateMissionEvent(accountId, missionEventData.EventID);
                if (dbMissionEvent.IsRewarded)
                {
                    continue;
                }

                foreach (var missionData in actualMissionDatas)
                {
                    MissionEventMission parentMission = null;

                    foreach (var missionScore in missionParameters.MissionScores)
                    {
                        if (missionScore.Score == 0)
                        {
                            continue;
                        }

                        if (missionScore.MissionType != missionData.MissionTypeID || !missionParameters.IsGood(missionData))
                        {
                            continue;
                        }

                        MissionEventMission? dbMission = await GetOrCreateMissionEventMission(accountId, missionEventData.EventID, missionData.MissionID);

                        if (parentMission == null && !string.IsNullOrEmpty(missionData.ParentMissionID))
                        {
                            // The parent row is fetched (and created if absent) even when the
                            // mission is then skipped as rewarded or completed.
                            parentMission = await GetOrCreateMissionEventMission(accountId, missionEventData.EventID, missionData.ParentMissionID);
                        }

                        if (dbMission.IsRewarded || missionData.IsCompleted(dbMission.Score))
                        {
                            continue;
                        }

                        // race mode
                        // you can only do single missions on the base of the stacked mission
                        if (parentMission != null && !parentMission.IsRewarded)
                        {
                            continue;
                        }

                        // Score, mission and event timestamps change only in memory here and are
                        // written by the single save after the loops.
                        dbMission.Score = missionData.CalculateScore(dbMission.Score, missionScore.Score);
                        dbMission.ChangedUTC = DateTime.UtcNow;
                        dbMissionEvent.ChangedUTC = DateTime.UtcNow;

                        ret.Add(dbMission.CreateCloudData());
                        // Both rows are added for every applied score, so the same event can
                        // appear several times in the result.
                        ret.Add(dbMissionEvent.CreateCloudData());

                        found = true;
                    }

                    parentMission = null;
                }
            }

            // The save runs only when a score was applied. Newly created rows were already saved
            // by the GetOrCreate helpers.
            if (found)
            {
                await dbContext.SaveChangesAsync();
            }

            return ret;
        }

        #endregion

        #region BattlePass

        /// <summary>
        /// Keeps only enabled events of type "BattlePass" that are running at the current UTC time.
        /// </summary>
        private async Task<List<EventCalendar>> GetBattlePasses()
        {
            return (await gameDataService.GetEvents()).Where(x => x.IsRunning(DateTime.UtcNow) && x.EventType == "BattlePass" && x.IsEnabled).ToList();
        }
        #endregion

        #region BattlePass Daily Missions

        /// <summary>
        /// The date alone is part of the key, so each UTC day gets its own row per account, event
        /// and mission, and progress starts from zero each day.
        /// </summary>
        public async Task<BattlePassDailyMission?> GetOrCreateBattlePassDailyMissionEvent(string accountId, string eventId, DateTime day, string missionId)
        {
            DateOnly date = DateOnly.FromDateTime(day);

            BattlePassDailyMission? ret = await dbContext.BattlePassDailyMissions.Where(x => x.AccountId == accountId && x.EventId == eventId && x.Day == date && x.MissionID == missionId).FirstOrDefaultAsync();
            if (ret == null)
            {
                ret = new BattlePassDailyMission();
                ret.EventId = eventId;
                ret.AccountId = accountId;
                ret.MissionID = missionId;
                ret.Day = date;

                ret.Score = 0;
                ret.IsRewarded = false;
                ret.ChangedUTC = DateTime.UtcNow;

                dbContext.BattlePassDailyMissions.Add(ret);

                await dbContext.SaveChangesAsync();
            }

            return ret;
        }

        /// <summary>
        /// Returns only today's rows, using the current UTC date.
        /// </summary>
        public async Task<List<BattlePassDailyMissionCloudData>> GetUserBattlePassDailyMissions(string accountId)
        {
            var day = DateOnly.FromDateTime(DateTime.UtcNow.Date);

            return await dbContext.BattlePassDailyMissions.Where(x => x.AccountId == accountId && x.Day == day).Select(x => x.CreateCloudData()).ToListAsync();
        }

        /// <summary>
        /// Rebuilds today's daily picks for every running battle pass instead of storing them. The
        /// seeded random generator makes every call on the same UTC day pick the same missions. A
        /// missing setup skips that pass. An unparsable or non-positive count makes the whole call
        /// return null, dropping passes already collected.
        /// </summary>
        public async Task<List<BattlePassDailyMissionData>> GetBattlePassDailyMissions()
        {
            List<BattlePassDailyMissionData> ret = new List<BattlePassDailyMissionData>();

            var battlePasses = await GetBattlePasses();
            var missionDatas = await gameDataService.GetMissionDatas();

            foreach (var battlePass in battlePasses)
            {
                var missionCategoryStat = await gameDataService.GetEventSetup(battlePass.EventID, "event_battlepass_quests_dailymissions_missionCategoryID");
                var missionCountStat = await gameDataService.GetEventSetup(battlePass.EventID, "event_battlepass_quests_dailymissions_count");

                if (missionCategoryStat == null || missionCountStat == null)
                {
                    continue;
                }

                int missionCount;
                if (!Int32.TryParse(missionCountStat.StatValue, out missionCount))
                {
                    return null;
                }

                if (missionCount <= 0)
                {
                    return null;
                }

                // Groups the category's missions by type with distinct ids. For example, types
                // kill (m1, m2) and win (m3) give {kill: [m1, m2], win: [m3]}.
                var missions = missionDatas.Where(x => x.CategoryID == missionCategoryStat.StatValue).GroupBy(x => x.MissionTypeID, x => x.MissionID).ToDictionary(x => x.Key, x => x.Distinct().ToList());

                BattlePassDailyMissionData battlePassDailyMission = new BattlePassDailyMissionData()
                {
                    EventId = battlePass.EventID,
                    Day = DateTime.UtcNow.Date,
                    MissionIds = new List<string>()
                };

                // The seed is the tick count of today's UTC date cast to int. A new generator per
                // pass means passes with the same type list in the same order get the same picks.
                var rand = new Random((int)DateTime.UtcNow.Date.Ticks);
                var missionTypes = missions.Keys.ToList();
                missionTypes.Shuffle(rand);
                // Picks up to missionCount types, then one mission id from each, all drawn from
                // rand. When there are fewer types than the count, Take returns all of them.
                missionTypes.Take(missionCount).ToList().ForEach(x => battlePassDailyMission.MissionIds.Add(missions[x].GetRandom(rand)));

                ret.Add(battlePassDailyMission);
            }

            return ret;
        }

        /// <summary>
        /// Scores go only to today's recomputed picks, and only for battle passes the account
        /// qualifies for by career points (and by the parent event's, when there is one).
        /// Non-premium accounts get a shorter pick list. Rewarded, completed and parent-blocked
        /// missions are skipped as in the mission event handler.
        /// </summary>
        private async Task<InventoryChanges> AddBattlePassDailyMissionEventScore(string accountId, MissionParameters missionParameters)
        {
            InventoryChanges ret = new InventoryChanges();

            if (missionParameters == null || missionParameters.MissionScores.Count == 0)
            {
                return ret;
            }

            var battlePassDailyMissionDatas = await GetBattlePassDailyMissions();
            if (battlePassDailyMissionDatas == null || !battlePassDailyMissionDatas.Any())
            {
                return ret;
            }

            bool found = false;
            var eventDatas = await gameDataService.GetEvents();

            var missionDatas = await gameDataService.GetMissionDatas();

            decimal careerPoints = await GetCareerPoints(accountId);

            foreach (var battlePassDailyMissionData in battlePassDailyMissionDatas)
            {
                var battlePassEvent = eventDatas.FirstOrDefault(x => x.EventID == battlePassDailyMissionData.EventId);
                if (battlePassEvent == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(battlePassEvent.ParentEventID))  // case when a Mission event has multiple seasons, but all of them uses the points of a parent event
                {
                    var parentEventData = eventDatas.FirstOrDefault(x => x.EventID == battlePassEvent.ParentEventID);
                    if (parentEventData == null || !parentEventData.HasCareerPoint((int)careerPoints))
                    {
                        continue;
                    }
                }

                if (!battlePassEvent.HasCareerPoint((int)careerPoints))
                {
                    continue;
                }

                BattlePass? battlePass = await dbContext.BattlePass.FirstOrDefaultAsync(x => x.AccountId == accountId && x.EventId == battlePassDailyMissionData.EventId);
                // With no BattlePass row or no premium pass, only the first N picks count, where N
                // is read from "event_battlepass_quests_dailymissions_count_free". For example,
                // picks [a, b, c] with N = 1 become [a]. A missing or unparsable setup keeps all
                // picks.
                if (battlePassDailyMissionData.MissionIds.Count > 0)
                {
                    // case when user doesn't have any passes
                    if (battlePass == null || !battlePass.HasOneOfThePremiumPass())
                    {
                        var countSetup = await gameDataService.GetEventSetup(battlePassDailyMissionData.EventId, "event_battlepass_quests_dailymissions_count_free");
                        if (countSetup != null && Int32.TryParse(countSetup.StatValue, out int missionCount))
                        {
                            // The trimmed list replaces MissionIds on the freshly built in-memory
                            // object only, which is discarded after this call.
                            battlePassDailyMissionData.MissionIds = battlePassDailyMissionData.MissionIds.GetRange(0, Math.Min(missionCount, battlePassDailyMissionData.MissionIds.Count));
                        }
                    }
                }

                // Mission definitions follow the order of missionDatas, not the shuffled pick
                // order.
                var missions = missionDatas.Where(x => battlePassDailyMissionData.MissionIds.Contains(x.MissionID)).ToList();
                if (!missions.Any())
                {
                    continue;
                }                    

                foreach (var missionData in missions)
                {
                    BattlePassDailyMission parentMission = null;

                    foreach (var missionScore in missionParameters.MissionScores)
                    {
                        if (missionScore.Score == 0)
                        {
                            continue;
                        }

                        if (missionScore.MissionType != missionData.MissionTypeID || !missionParameters.IsGood(missionData))
                        {
                            continue;
                        }

                        // The row is keyed by the pick's Day, which was set from the current UTC
                        // date when the picks were built.
                        var dbMission = await GetOrCreateBattlePassDailyMissionEvent(accountId, battlePassDailyMissionData.EventId, battlePassDailyMissionData.Day, missionData.MissionID);

                        if (parentMission == null && !string.IsNullOrEmpty(missionData.ParentMissionID))
                        {
                            parentMission = await GetOrCreateBattlePassDailyMissionEvent(accountId, battlePassDailyMissionData.EventId, battlePassDailyMissionData.Day, missionData.ParentMissionID);
                        }

                        if (dbMission.IsRewarded || missionData.IsCompleted(dbMission.Score))
                        {
                            continue;
                        }

                        // race mode
                        // you can only do single missions on the base of the stacked mission
                        if (parentMission != null && !parentMission.IsRewarded)
                        {
                            continue;
                        }

                        dbMission.Score = missionData.CalculateScore(dbMission.Score, missionScore.Score);
                        dbMission.ChangedUTC = DateTime.UtcNow;

                        // Only mission rows are reported. Unlike the mission event handler, no
                        // event-level row is touched.
                        ret.Add(dbMission.CreateCloudData());

                        found = true;
                    }

                    parentMission = null;
                }
            }

            // As above, the save runs only when some score was applied. New rows were already
            // saved as they were created.
            if (found)
            {
                await dbContext.SaveChangesAsync();
            }

            return ret;
        }
        #endregion
    }
}
