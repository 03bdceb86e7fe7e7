/*
 * Keeps a per-account inbox in the game database: it lists visible messages with their rewards and
 * read state, marks messages read or claimed, and inserts new system messages. A message is
 * visible to an account only while it is enabled, addressed to that account or to all users, and
 * inside its from/end UTC window, and each message query repeats that filter. Claiming takes a
 * Redis lock per account, drops messages already claimed, and grants all their items and reward
 * pools in one StoreService call. Read/claim rows are written only after that grant succeeds. The
 * Send methods add messages, and battle pass messages also get reward rows.
 */
using Common;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.GameData;
using static Common.Dto.GameData.Arena;
using Common.Dto.Store;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RedLockNet.SERedis;

namespace WelsaLor.Services
{
    public class InboxService
    {
        private readonly StoreService storeService;
        private readonly ILogger<InboxService> logger;
        /// <summary>
        /// Shared by every method; the read and claim paths change entities loaded through it and
        /// rely on a final SaveChangesAsync to write those changes.
        /// </summary>
        private readonly GameContext dbContext;
        /// <summary>
        /// Used only by ClaimInboxMessages, to serialize claims for the same account.
        /// </summary>
        private readonly RedLockFactory redLockFactory;


        public InboxService(StoreService storeService, ILogger<InboxService> logger, GameContext dbContext, RedLockFactory redLockFactory)
        {
            this.storeService = storeService;
            this.logger = logger;
            this.dbContext = dbContext;
            this.redLockFactory = redLockFactory;
        }

        /// <summary>
        /// Returns null both when the id does not exist and when the message is not visible to this
        /// account right now.
        /// </summary>
        public async Task<InboxMessage> GetInboxMessage(string accountId, int messageId)
        {
            return await dbContext.InboxMessages.FirstOrDefaultAsync(x => x.Id == messageId &&
                x.IsEnabled && (x.ForAllUsers || x.AccountIds.Contains(accountId)) && x.FromDateUTC <= DateTime.UtcNow &&
                x.EndDateUTC >= DateTime.UtcNow);
        }

        /// <summary>
        /// Projects each row to cloud data inside the query; GetAccountInboxMessages and
        /// ClaimAllInboxMessages build on this list.
        /// </summary>
        public async Task<List<InboxMessageCloudData>> GetInboxMessages(string accountId)
        {
            return await dbContext.InboxMessages.Where(x => x.IsEnabled
                && (x.ForAllUsers || x.AccountIds.Contains(accountId))
                && x.FromDateUTC <= DateTime.UtcNow
                && x.EndDateUTC >= DateTime.UtcNow).Select(x => x.CreateCloudData()).ToListAsync();
        }

        /// <summary>
        /// Requested ids that are missing or not visible simply drop out of the result; no error is
        /// reported for them.
        /// </summary>
        public async Task<List<InboxMessage>> GetInboxMessages(string accountId, List<int> messageIds)
        {
            return await dbContext.InboxMessages.Where(x => messageIds.Contains(x.Id) &&
                x.IsEnabled && (x.ForAllUsers || x.AccountIds.Contains(accountId)) && x.FromDateUTC <= DateTime.UtcNow &&
                x.EndDateUTC >= DateTime.UtcNow).ToListAsync();
        }

        /// <summary>
        /// Null means the account has never read or claimed this message.
        /// </summary>
        public async Task<ReadInboxMessage?> GetReadInboxMessage(string accountId, int messageId)
        {
            return await dbContext.ReadInboxMessages.FirstOrDefaultAsync(x => x.MessageId == messageId && x.AccountId == accountId);
        }

        /// <summary>
        /// Filters read rows by account and id only, with no check on whether the message is still
        /// visible.
        /// </summary>
        public async Task<List<ReadInboxMessage>> GetReadInboxMessages(string accountId, IEnumerable<int> messageIds)
        {
            return await dbContext.ReadInboxMessages.Where(x => messageIds.Contains(x.MessageId) && x.AccountId == accountId).ToListAsync();
        }

        public async Task<List<ReadInboxMessage>> GetReadInboxMessages(string accountId)
        {
            return await dbContext.ReadInboxMessages.Where(x => x.AccountId == accountId).ToListAsync();
        }


        public async Task<List<InboxMessageReward>> GetInboxMessageRewards(int messageId)
        {
            return await dbContext.InboxMessageRewards.Where(x => x.MessageId == messageId).ToListAsync();
        }

        /// <summary>
        /// Reward rows belong to the message, not the account, so there is no account filter here.
        /// </summary>
        public async Task<List<InboxMessageReward>> GetInboxMessageRewards(IEnumerable<int> messageIds)
        {
            return await dbContext.InboxMessageRewards.Where(x => messageIds.Contains(x.MessageId)).ToListAsync();
        }

        /// <summary>
        /// Joins the visible messages with their reward rows and this account's read row, in three
        /// queries rather than one per message.
        /// </summary>
        public async Task<List<InboxMessageCloudData>> GetAccountInboxMessages(string accountId)
        {
            var ret = new List<InboxMessageCloudData>();
            var messages = await GetInboxMessages(accountId);
            var messageIds = messages.Select(x => x.Id);
            var readMessages = await GetReadInboxMessages(accountId, messageIds);
            // Grouping before ToDictionary avoids a duplicate-key exception if more than one read
            // row exists for a message; the first row wins.
            var readMessagesDict = readMessages.GroupBy(x => x.MessageId).ToDictionary(x => x.Key, x => x.First());
            var rewards = await GetInboxMessageRewards(messageIds);
            var rewardsDict = rewards.GroupBy(x => x.MessageId).ToDictionary(x => x.Key, x => x.Select(a => a.CreateCloudData()).ToList());

            foreach (var message in messages)
            {
                // Messages without reward rows keep the Rewards value CreateCloudData gave them.
                if (rewardsDict.TryGetValue(message.Id, out var rewardsList))
                {
                    message.Rewards = rewardsList;
                }

                if (readMessagesDict.TryGetValue(message.Id, out var readMessage))
                {
                    message.ReadMessage = readMessage.CreateCloudData();
                }
                ret.Add(message);
            }
            return ret;
        }

        /// <summary>
        /// Returns SR_DataOrServiceError when nothing is visible. Otherwise it passes every visible
        /// id on, and ClaimInboxMessages drops the ones already claimed.
        /// </summary>
        public async Task<ClaimInboxMessageResponse> ClaimAllInboxMessages(string accountId)
        {
            var messages = await GetInboxMessages(accountId);

            if (messages == null || messages.Count == 0)
            {
                return new ClaimInboxMessageResponse()
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var messageIds = messages.Select(x => x.Id).ToList();

            return await ClaimInboxMessages(accountId, messageIds);
        }

        public async Task<ClaimInboxMessageResponse> ClaimInboxMessages(string accountId, List<int> messageIds)
        {
            // Held until the claim is saved, so a second claim of the same account reads the
            // messages only after this one has stamped them as claimed.
            await using var redLock = await redLockFactory.CreateLockAsync(Locks.RedisKeyCreator.GetLockAccountPlayer(accountId), TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(500));
            // With a 10 second wait and 500 ms retries, a claim that cannot get the lock in time
            // changes nothing and reports SR_ResourceLocked.
            if (redLock.IsAcquired == false)
                return new ClaimInboxMessageResponse { ErrorCode = "SR_ResourceLocked" };

            var readInboxMessages = await GetReadInboxMessages(accountId, messageIds);
            // A read row with a null ClaimDate means read but not claimed, so that message still
            // qualifies.
            var claimedIds = readInboxMessages.Where(x => x.ClaimDate != null).Select(x => x.MessageId).ToList();
            var activeMessages = await GetInboxMessages(accountId, messageIds);

            // Example: request [1,2,3] where 2 is already claimed and 3 has expired leaves ids
            // [1], and only message 1's rewards are fetched.
            var inboxMessages = activeMessages.Where(x => !claimedIds.Contains(x.Id)).ToList();
            var ids = inboxMessages.Select(x => x.Id).ToList();
            var rewards = await GetInboxMessageRewards(ids);

            // Senders and ids are comma-joined in the same message order, e.g. ids "1,4", so the
            // transaction records which messages paid out.
            var paramTransaction = new AccountTransactionParams(
                string.Join(',', inboxMessages.Select(x => x.Sender)),
                string.Join(',', inboxMessages.Select(x => x.Id))
                );
            
            var storeServiceDto = new StoreServiceDto(accountId,
                null,
                $"Claim all inbox reward for account: {accountId}",
                EnumTransactionType.ClaimInboxMessageReward,
                EnumPlatform.All,
                paramTransaction,
                false);

            // One reward row can carry an item, a reward pool, or both, and each part is added on
            // its own.
            foreach (var reward in rewards)
            {
                if (reward.ItemId != null)
                {
                    storeServiceDto.ToReward.Items.Add(new GameItemsDto()
                    {
                        item_name = reward.ItemId,
                        amount = reward.Amount
                    });
                }

                if (reward.RewardPoolId != null)
                {
                    // Each row adds its pool with count 1, so two rows naming the same pool add
                    // two entries.
                    storeServiceDto.RewardPools.Add(new StoreServiceDto.RewardPool(reward.RewardPoolId, 1));
                }
            }

            // Read rows are created and stamped only after the store grant succeeds, so a failed
            // grant returns an error code and leaves the messages unclaimed.
            var storeResult = await storeService.ManageUserResources(storeServiceDto);

            if (storeResult.IsError())
            {
                // The store's error code and message parameters go back to the caller unchanged.
                logger.LogError($"ClaimInboxMessages failed for user {accountId} - {storeResult.ErrorCode}");
                return new ClaimInboxMessageResponse
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            var readInboxMessageCloudDatas = new List<ReadInboxMessageCloudData>(ids.Count);

            foreach (var id in ids)
            {
                // An existing row here is a read but unclaimed message; it is a tracked entity, so
                // setting its dates below is persisted by the final save.
                var readInboxMessage = readInboxMessages.FirstOrDefault(x => x.MessageId == id);

                if (readInboxMessage == null)
                {
                    // Claiming also counts as reading, so new rows get both dates. Each new row is
                    // saved at once, one database round trip per message.
                    var newReadInboxMessage = new ReadInboxMessage() { MessageId = id, AccountId = accountId, ClaimDate = DateTime.UtcNow, ReadDate = DateTime.UtcNow };
                    dbContext.ReadInboxMessages.Add(newReadInboxMessage);
                    await dbContext.SaveChangesAsync();

                    readInboxMessage = newReadInboxMessage;
                }
                else
                {
                    readInboxMessage.ClaimDate = DateTime.UtcNow;
                    readInboxMessage.ReadDate = DateTime.UtcNow;
                }
                readInboxMessageCloudDatas.Add(readInboxMessage.CreateCloudData());
            }
            
            // Writes the date changes made to existing rows in the loop.
            await dbContext.SaveChangesAsync();
            
            return new ClaimInboxMessageResponse
            {
                InventoryChanges = storeResult.Data,
                ReadMessages = readInboxMessageCloudDatas
            };
        }

        /// <summary>
        /// Same steps as claiming but with no lock and no store call. It filters on ReadDate, so
        /// messages already read, including claimed ones since claiming sets ReadDate, are skipped.
        /// </summary>
        public async Task<ReadInboxMessageResponse> ReadInboxMessages(string accountId, List<int> messageIds)
        {
            var readInboxMessages = await GetReadInboxMessages(accountId, messageIds);
            var readIds = readInboxMessages.Where(x => x.ReadDate != null).Select(x => x.MessageId).ToList();
            var activeMessages = await GetInboxMessages(accountId, messageIds);

            var inboxMessages = activeMessages.Where(x => !readIds.Contains(x.Id)).ToList();
            var ids = inboxMessages.Select(x => x.Id).ToList();

            var readInboxMessageCloudDatas = new List<ReadInboxMessageCloudData>(ids.Count);

            foreach (var id in ids)
            {
                var readInboxMessage = readInboxMessages.FirstOrDefault(x => x.MessageId == id);

                if (readInboxMessage == null)
                {
                    // No ClaimDate is set, so the message can still be claimed later.
                    var newReadInboxMessage = new ReadInboxMessage() { MessageId = id, AccountId = accountId, ReadDate = DateTime.UtcNow };
                    dbContext.ReadInboxMessages.Add(newReadInboxMessage);
                    await dbContext.SaveChangesAsync();

                    readInboxMessage = newReadInboxMessage;
                }
                else
                {
                    readInboxMessage.ReadDate = DateTime.UtcNow;
                }

                readInboxMessageCloudDatas.Add(readInboxMessage.CreateCloudData());
            }

            await dbContext.SaveChangesAsync();

            return new ReadInboxMessageResponse
            {
                ReadMessages = readInboxMessageCloudDatas
            };
        }

        /// <summary>
        /// Creates a reward message for one account, visible for 45 days, whose rewards are stored
        /// as separate reward rows.
        /// </summary>
        public async Task SendBattlePassEndedMessage(string accountId, EventCalendar eventData, int unlockedTiers, bool isPremium, List<BattlePassPool>? rewards, List<GameItemsDto>? extraRewards)
        {
            // Params are the event id, the unlocked tier count and "1" or "0" for premium. The
            // same values are also copied into Param1 to Param3.
            var messageParams = new string[] { eventData.EventID, unlockedTiers.ToString(), isPremium ? "1" : "0" };

            var message = new InboxMessage()
            {
                AccountIds = new string[] { accountId },
                TitleLocId = "Inbox_battlepass_ended_title",
                ContentLocId = "Inbox_battlepass_ended_content",
                FromDateUTC = DateTime.UtcNow,
                EndDateUTC = DateTime.UtcNow.AddDays(45),
                IsEnabled = true,
                Sender = InboxMessageSenderType.BattlePass,
                Type = InboxMessageType.Reward,
                ForAllUsers = false,
                Params = messageParams,
                Param1 = messageParams[0],
                Param2 = messageParams[1],
                Param3 = messageParams[2]
            };

            dbContext.InboxMessages.Add(message);
            // The message is saved before its rewards so that message.Id exists for the reward
            // rows to reference.
            await dbContext.SaveChangesAsync();

            if (rewards != null)
            {
                foreach (var reward in rewards)
                {
                    // Each battle pass pool becomes a row with only a RewardPoolId, which
                    // ClaimInboxMessages grants with count 1.
                    var messageReward = new InboxMessageReward()
                    {
                        MessageId = message.Id,
                        RewardPoolId = reward.RewardPoolID
                    };

                    dbContext.InboxMessageRewards.Add(messageReward);
                }
            }

            if (extraRewards != null)
            {
                foreach (var reward in extraRewards)
                {
                    // Extra items become rows with only an item and an amount cast to int.
                    var messageReward = new InboxMessageReward()
                    {
                        MessageId = message.Id,
                        ItemId = reward.item_name,
                        Amount = (int)reward.amount
                    };

                    // Nothing is saved inside the loops; all reward rows are written together by
                    // the save that follows.
                    dbContext.InboxMessageRewards.Add(messageReward);
                }
            }

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Adds no reward rows. The pool id travels only inside Params, so claiming this message
        /// grants nothing through the store.
        /// </summary>
        public async Task SendArenaEndedMessage(string accountId, Leaderboard? arenaLeaderboardData, int rank, string? accountName1st, string? accountName2nd, string? accountName3rd)
        {
            var rewardPoolId = arenaLeaderboardData != null ? arenaLeaderboardData.RewardPoolID : "";
            // The order is the top three names, then rank, then pool id. Names may be null, and
            // the pool id is an empty string when no leaderboard is given.
            var messageParams = new string[] { accountName1st, accountName2nd, accountName3rd, rank.ToString(), rewardPoolId };

            var message = new InboxMessage()
            {
                AccountIds = new string[] { accountId },
                TitleLocId = "Inbox_arena_tournament_ended_title",
                ContentLocId = "Inbox_arena_tournament_ended_content",
                FromDateUTC = DateTime.UtcNow,
                EndDateUTC = DateTime.UtcNow.AddDays(45),
                IsEnabled = true,
                Sender = InboxMessageSenderType.Arena,
                Type = InboxMessageType.Reward,
                ForAllUsers = false,
                Params = messageParams
            };

            dbContext.InboxMessages.Add(message);
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Broadcasts a message to all users for 2 days, with no AccountIds and no reward rows.
        /// </summary>
        public async Task SendRewardLockStateChangedMessage(bool isLockStart, int RewardUnlockLagSecs = 0)
        {
            // Whole hours, truncated: 5400 seconds is 1.5 hours and gives "1", and the default of
            // 0 gives "0".
            int hoursForUnlock = (int)TimeSpan.FromSeconds(RewardUnlockLagSecs).TotalHours;
            var messageParams = new string[] { hoursForUnlock.ToString() };

            var message = new InboxMessage()
            {
                TitleLocId = isLockStart ? "Inbox_rewards_distribution_lock_started_title" : "Inbox_rewards_distribution_lock_ended_title",
                ContentLocId = isLockStart ? "Inbox_rewards_distribution_lock_started_content" : "Inbox_rewards_distribution_lock_ended_content",
                FromDateUTC = DateTime.UtcNow,
                EndDateUTC = DateTime.UtcNow.AddDays(2),
                IsEnabled = true,
                Sender = InboxMessageSenderType.RewardsSender,
                Type = InboxMessageType.Reward,
                ForAllUsers = true,
                Params = messageParams
            };

            dbContext.InboxMessages.Add(message);
            await dbContext.SaveChangesAsync();
        }
    }
}
