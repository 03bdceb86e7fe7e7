using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto.GameData;
using Common.Dto.Store;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using StackExchange.Redis;
using WelsaLor.Data;
using WelsaLor.Data.Entities;
using WelsaLor.Services;

namespace WelsaLor.Tests;

/// <summary>
/// Seeding shared by the inbox, mission, live-event and arena tests: game-data tables, event
/// calendar rows, the event setups the worker would write to Redis, accounts and items.
/// </summary>
public static class LiveSeed
{
    public const string EventHeader = "EventType,EventID,NameID,DescID,StartTime,EndTime,ComingSoonHours,MinCareerXP,IsEnabled,EventSetupID,PeriodHour,ParentEventID";

    public static string Id(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12];

    /// <summary>A table from its header and rows; the type row is all strings (GetGameData skips it).</summary>
    public static (string, string) Table(string key, string header, params string[] rows) =>
        (key, TestGameData.Csv(header, string.Join(",", header.Split(',').Select(_ => "string")), rows));

    /// <summary>An EventCalendar row running (or ended, with negative hours) around now.</summary>
    public static string Event(string type, string id, double startHours = -24, double endHours = 24, int minCareer = 0, string parent = "", decimal periodHour = 0) =>
        $"{type},{id},n,d,{DateTime.UtcNow.AddHours(startHours):yyyy-MM-dd HH:mm:ss},{DateTime.UtcNow.AddHours(endHours):yyyy-MM-dd HH:mm:ss},0,{minCareer},true,setup_{id},{periodHour},{parent}";

    /// <summary>Game items the store may grant or burn from the inventory.</summary>
    public static (string, string) Items(params string[] ids) =>
        Table(GameItem.TableName, "ItemID,NameID,Category,IsTradable,Rarity,Color,DescriptionID", ids.Select(x => $"{x},{x},c,false,common,white,d").ToArray());

    /// <summary>Reward pools that always give a fixed amount: (pool, item, amount).</summary>
    public static (string, string) RewardPools(params (string Pool, string Item, int Amount)[] pools) =>
        Table(RewardPool.TableName, "ID,RNGMethod,RewardType,RewardID,AmountMin,AmountMax,Chance", pools.Select(x => $"{x.Pool},roll_each,item,{x.Item},{x.Amount},{x.Amount},100").ToArray());

    /// <summary>Price pools paid in inventory items: (pool, item, amount).</summary>
    public static (string, string) PricePools(params (string Pool, string Item, int Amount)[] pools) =>
        Table(Prices.TableName, "ID,Platform,PriceType,ItemID,Amount", pools.Select(x => $"{x.Pool},All,item,{x.Item},{x.Amount}").ToArray());

    public static (string, string) Constants(params (string Key, decimal Value)[] values) =>
        Table(ConstantsDto.TableName, "Key,Value", values.Select(x => $"{x.Key},{x.Value}").ToArray());

    /// <summary>Writes an event's setups to the Redis hash the event-setup worker fills for a game-data version.</summary>
    public static async Task SetEventSetups(this ProgramFixture program, string version, string eventId, params (string Stat, string Value)[] stats)
    {
        var db = program.Get<IConnectionMultiplexer>().GetDatabase(program.Get<IConfiguration>().GetValue<int>("Redis:RedisEventSetupsInt"));
        var value = new RedisEventSetupValue
        {
            EventID = eventId, EventSetupID = "setup_" + eventId, IsEnabled = true, StartTime = DateTime.UtcNow.AddDays(-1), LastUpdated = DateTime.UtcNow,
            EventSetups = stats.Select(x => new EventCalendar.Setup { SetupID = "setup_" + eventId, StatType = x.Stat, StatValue = x.Value }).ToList()
        };
        await db.HashSetAsync(IGameDataService.GetHashKey(version), eventId, JsonConvert.SerializeObject(value));
    }

    /// <summary>A new player account holding the given inventory items.</summary>
    public static async Task<string> NewAccount(this ProgramFixture program, params (string Item, decimal Quantity)[] items)
    {
        var accountId = Id("acc-");
        await program.WithGame(async db =>
        {
            var account = PlayerAccount.New(accountId);
            account.Nickname = "n" + accountId;
            db.PlayerAccounts.Add(account);
            db.AccountItems.AddRange(items.Select(x => new AccountItem { AccountId = accountId, ItemId = x.Item, Quantity = x.Quantity }));
            return await db.SaveChangesAsync();
        });
        return accountId;
    }

    public static Task<decimal> Quantity(this ProgramFixture program, string accountId, string item) =>
        program.WithGame(db => db.AccountItems.Where(x => x.AccountId == accountId && x.ItemId == item).Select(x => x.Quantity).FirstOrDefaultAsync());

    public static T Service<T>(this IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();
}

[Collection("Program")]
public class InboxMissionTests
{
    private readonly ProgramFixture program;

    public InboxMissionTests(ProgramFixture program) => this.program = program;

    [Fact]
    public async Task InboxIsReadAndClaimedOnceWithItemAndPoolRewardsGrantedThroughTheStore()
    {
        var version = await program.AddTables(LiveSeed.Items("Gem", "Gold"), LiveSeed.RewardPools(("inboxPool", "Gold", 7)));
        var accountId = await program.NewAccount();
        var other = await program.NewAccount();
        int mine = 0, expired = 0, foreign = 0;
        await program.WithGame(async db =>
        {
            InboxMessage Message(string acc, int fromDays, int endDays) => new()
            {
                AccountIds = new[] { acc }, IsEnabled = true, FromDateUTC = DateTime.UtcNow.AddDays(fromDays), EndDateUTC = DateTime.UtcNow.AddDays(endDays),
                Sender = InboxMessageSenderType.Admin, Type = InboxMessageType.Reward, TitleLocId = "t"
            };
            var messages = new[] { Message(accountId, -1, 1), Message(accountId, -3, -2), Message(other, -1, 1) };
            db.InboxMessages.AddRange(messages);
            await db.SaveChangesAsync();
            (mine, expired, foreign) = (messages[0].Id, messages[1].Id, messages[2].Id);
            db.InboxMessageRewards.AddRange(
                new InboxMessageReward { MessageId = mine, ItemId = "Gem", Amount = 5 },
                new InboxMessageReward { MessageId = mine, RewardPoolId = "inboxPool" },
                new InboxMessageReward { MessageId = expired, ItemId = "Gem", Amount = 100 },
                new InboxMessageReward { MessageId = foreign, ItemId = "Gem", Amount = 100 });
            return await db.SaveChangesAsync();
        });

        using var scope = await program.GameScope(version);
        var inbox = scope.Service<InboxService>();

        // Only the active message addressed to the account is listed, with its rewards.
        var listed = (await inbox.GetAccountInboxMessages(accountId)).Where(x => x.Id == mine || x.Id == expired || x.Id == foreign).ToList();
        Assert.Equal(mine, Assert.Single(listed).Id);
        Assert.Equal(2, listed[0].Rewards.Count);
        Assert.Null(listed[0].ReadMessage);
        Assert.Null(await inbox.GetInboxMessage(accountId, expired));

        // Reading marks the message read, not claimed.
        var read = await inbox.ReadInboxMessages(accountId, new List<int> { mine, foreign });
        var readRow = Assert.Single(read.ReadMessages);
        Assert.NotNull((await inbox.GetReadInboxMessage(accountId, mine))?.ReadDate);
        Assert.Null((await inbox.GetReadInboxMessage(accountId, mine))?.ClaimDate);

        // Claiming grants the item and the pool through the store; the expired and foreign
        // messages give nothing, and a second claim grants nothing more.
        var claim = await inbox.ClaimInboxMessages(accountId, new List<int> { mine, expired, foreign });
        Assert.False(claim.IsError());
        Assert.Single(claim.ReadMessages);
        Assert.Equal((5m, 7m), (await program.Quantity(accountId, "Gem"), await program.Quantity(accountId, "Gold")));
        Assert.NotNull((await inbox.GetReadInboxMessage(accountId, mine))?.ClaimDate);
        Assert.True(await program.WithGame(db => db.Transactions.AnyAsync(x => x.AccountId == accountId && x.Type == EnumTransactionType.ClaimInboxMessageReward && x.Param2 == mine.ToString())));

        await inbox.ClaimAllInboxMessages(accountId);
        Assert.Equal(5m, await program.Quantity(accountId, "Gem"));
        Assert.Equal(0m, await program.Quantity(other, "Gem"));
    }
}
