/*
 * Tests that weapon-NFT events update stored weapons and feed their dynamic data to the Lorlatra
 * queue. Events arrive in two ways: published on the game-data RabbitMQ queue, or passed straight
 * to CoreApiService. Seed builds one pending weapon and one event for each entry of Cases, keeping
 * the same order, so seeded[i] always belongs to Cases[i]. Weapons reloads the rows. AssertApplied
 * then checks them, using ReadLorlatra to drain the Lorlatra queue up to a marker message it sends
 * itself.
 */
using System.Text;
using Common;
using Common.Data.Entities;
using Common.Dto.SessionInfo;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using VerkoSdk;
using VerkoSdk.ApiModels;

namespace WelsaLor.Tests;

/// <summary>
/// xUnit runs the tests of one collection one at a time, so only one test at a time drains the
/// shared Lorlatra queue.
/// </summary>
[Collection("Program")]
public class WeaponNftEventTests
{
    private readonly ProgramFixture program;

    public WeaponNftEventTests(ProgramFixture program) => this.program = program;

    /// <summary>
    /// One weapon-NFT event per case and what it must leave: the weapon's status, and whether its
    /// dynamic data goes to the Lorlatra queue (OnChain: the weapon is known to Verko).
    /// </summary>
    private static readonly (string Method, bool Success, bool Receiver, bool OnChain, EnumNftWeaponStatus Status, bool Feed)[] Cases =
    {
        ("mint", true, true, true, EnumNftWeaponStatus.WorkableNft, true),
        ("mint", true, false, true, EnumNftWeaponStatus.Pending, true),
        ("mint", true, true, false, EnumNftWeaponStatus.WorkableNft, false),
        ("withdrawn", true, true, true, EnumNftWeaponStatus.Withdrawed, true),
        ("burn", true, true, true, EnumNftWeaponStatus.Dismantled, false),
        ("deposit", true, false, true, EnumNftWeaponStatus.WorkableNft, false),
        ("mint", false, true, true, EnumNftWeaponStatus.CorruptedOnMint, false),
        ("withdrawn", false, true, true, EnumNftWeaponStatus.CorruptedOnBurn, false),
    };

    /// <summary>
    /// Identifier is the weapon's NFT id, which the Lorlatra messages carry. Stats are the stats
    /// Verko holds, which a fed message must repeat.
    /// </summary>
    private record Seeded(long Id, WeaponNftUpdateDto Event, string Identifier, List<VerkoClient.NFTStat> Stats);

    /// <summary>
    /// Stores one pending weapon per case (and its NFT in Verko when OnChain) and builds its event,
    /// which carries a new nonce and the receiver.
    /// </summary>
    private async Task<List<Seeded>> Seed()
    {
        var verko = program.Get<VerkoClient>();
        var seeded = new List<Seeded>();
        foreach (var c in Cases)
        {
            var receiver = Guid.NewGuid().ToString();
            // Both values are random so that each run has its own weapons. For example, index 4321
            // gives a damage stat of 4321 % 100 = 21.
            var (index, nonce) = (Random.Shared.Next(1, 1_000_000), Random.Shared.Next(1, 100_000));
            // The row is stored with nonce 0. The event's nonce only appears in the database once
            // the event is applied, and the queue test waits on exactly that.
            var weapon = new AccountWeapon { TokenId = "WPN-" + Guid.NewGuid().ToString("N")[..8], Index = index, Nonce = 0, GameDataId = "w1", Status = EnumNftWeaponStatus.Pending, UtcCreated = DateTime.UtcNow };
            await program.WithGame(db => { db.AccountWeapons.Add(weapon); return db.SaveChangesAsync(); });
            var stats = new List<VerkoClient.NFTStat> { new() { name = "damage", value = index % 100 } };
            if (c.OnChain)
                verko.AddNftWeapon(receiver, weapon.TokenId, nonce, index, stats);
            // Only the in-memory weapon takes the event's nonce, before GetWeaponNftId is called.
            // The stored row still keeps 0.
            weapon.Nonce = nonce;
            seeded.Add(new Seeded(weapon.Id, new WeaponNftUpdateDto
            {
                success = c.Success, method = c.Method,
                data = new WeaponNftUpdateData { tokenId = weapon.TokenId, index = index, nonce = nonce, receiver = c.Receiver ? receiver : "" }
            }, weapon.GetWeaponNftId(), stats));
        }
        return seeded;
    }

    private async Task<Dictionary<long, AccountWeapon>> Weapons(List<Seeded> seeded)
    {
        // The ids are copied into a list so that EF can translate Contains into an IN query.
        var ids = seeded.Select(x => x.Id).ToList();
        return await program.WithGame(db => db.AccountWeapons.AsNoTracking().Where(x => ids.Contains(x.Id)).ToDictionaryAsync(x => x.Id));
    }

    /// <summary>
    /// Each weapon's status, owner and nonce follow its case, and exactly the feed cases' dynamic
    /// data reached the Lorlatra queue.
    /// </summary>
    private async Task AssertApplied(List<Seeded> seeded, Dictionary<long, AccountWeapon> weapons)
    {
        // Any drained message for another weapon is dropped. ToDictionary throws on a repeated
        // identifier, so a weapon fed twice fails the test.
        var sent = (await ReadLorlatra()).Where(m => seeded.Any(s => s.Identifier == (string)m["data"]["identifier"]))
            .ToDictionary(m => (string)m["data"]["identifier"]);
        for (var i = 0; i < Cases.Length; i++)
        {
            var (c, s, weapon) = (Cases[i], seeded[i], weapons[seeded[i].Id]);
            // The owner is expected only when the event succeeded. The second case therefore
            // expects an empty-string owner, and the failed cases expect null. The nonce must
            // match the event even on failure.
            Assert.Equal((c.Status, c.Success ? s.Event.data.receiver : null, s.Event.data.nonce), (weapon.Status, weapon.AccountId, weapon.Nonce.Value));
            Assert.Equal(c.Feed, sent.TryGetValue(s.Identifier, out var msg));
            // msg is null exactly when the case has no feed, and the assertion above has already
            // checked that.
            if (msg == null) continue;
            Assert.Equal(Config("LorlatraRabbitMQueue"), (string)msg["pattern"]["cmd"]);
            Assert.StartsWith(s.Identifier + "_", (string)msg["id"]);
            Assert.Equal(JsonConvert.SerializeObject(s.Stats), msg["data"]["dynamicData"]["Stats"].ToString(Formatting.None));
        }
    }

    /// <summary>
    /// Queue names and connection strings come from the program's own configuration, so the test
    /// uses the same queues as the program.
    /// </summary>
    private string Config(string key) => program.Get<IConfiguration>().GetValue<string>(key);

    private IConnection Connect() => new ConnectionFactory { Uri = new Uri(Config("LorlatraRabbitMQConnection")) }.CreateConnection();

    /// <summary>
    /// Sends a marker through the program's Lorlatra service and returns the messages that reach
    /// the Lorlatra queue before it (one channel publishes in order), taking them off the queue.
    /// </summary>
    private async Task<List<JObject>> ReadLorlatra()
    {
        var lorlatra = program.Get<LorlatraRabbitMQService>();
        var marker = "marker-" + Guid.NewGuid();
        // The marker goes out through the program's own service, so it arrives after any message
        // the program published before it.
        lorlatra.SendMessage(lorlatra.CreateLorlatraQueueMsg(new LorlatraRabbitMQService.QueueNftMessage { identifier = marker }));
        using var connection = Connect();
        using var channel = connection.CreateModel();
        var read = new List<JObject>();
        // Polls every 100 ms on an empty queue and gives up after 15 seconds.
        var until = DateTime.UtcNow.AddSeconds(15);
        while (DateTime.UtcNow < until)
        {
            // With auto-ack on, each read removes the message from the queue.
            var got = channel.BasicGet(Config("LorlatraRabbitMQueue"), true);
            if (got == null) { await Task.Delay(100); continue; }
            var msg = JObject.Parse(Encoding.UTF8.GetString(got.Body.ToArray()));
            // The null-conditional access guards against messages without a data object.
            if ((string)msg["data"]?["identifier"] == marker)
                return read;
            read.Add(msg);
        }
        throw new TimeoutException("The marker did not reach the Lorlatra queue");
    }

    [Fact]
    public async Task EventsOnTheQueueUpdateWeaponsAndFeedTheirDynamicDataToLorlatra()
    {
        var seeded = await Seed();
        // Events are published through the default exchange, which routes them by queue name.
        using (var connection = new ConnectionFactory { Uri = new Uri(Config("GameDataRepositoryRabbitMQConnection")) }.CreateConnection())
        using (var channel = connection.CreateModel())
        {
            // An event for a weapon the game doesn't hold is acked and leaves the others alone.
            var unknown = new WeaponNftUpdateDto { success = true, method = "mint", data = new WeaponNftUpdateData { tokenId = "WPN-none", index = -1 } };
            // The unknown event is published first. The real events still being applied afterwards
            // shows it was consumed without blocking the queue.
            foreach (var e in seeded.Select(x => x.Event).Prepend(unknown))
                channel.BasicPublish("", Config("GameDataRepositoryRabbitMQueue"), null, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(e)));
        }

        // The wait ends once every row holds its event's nonce instead of the seeded 0.
        var weapons = await ProgramFixture.Eventually(() => Weapons(seeded),
            w => seeded.All(s => w[s.Id].Nonce == s.Event.data.nonce), 30);
        await AssertApplied(seeded, weapons);
    }

    [Fact]
    public async Task CoreApiServiceAppliesOneEventGivenByACaller()
    {
        var seeded = await Seed();
        // GameScope also creates the game version row that the service needs outside a request.
        using (var scope = await program.GameScope(TestGameData.BaseVersion))
        {
            var core = scope.ServiceProvider.GetRequiredService<CoreApiService>();
            foreach (var s in seeded)
                Assert.False((await core.UpdateWeaponNfts(s.Event)).IsError);

            var unknown = await core.UpdateWeaponNfts(new WeaponNftUpdateDto { success = true, method = "mint", data = new WeaponNftUpdateData { tokenId = "WPN-none", index = -1 } });
            // An unknown weapon comes back as an error result, not an exception.
            Assert.Equal((true, "no weapons in db for message found"), (unknown.IsError, unknown.Message));
        }
        await AssertApplied(seeded, await Weapons(seeded));
    }

    [Fact]
    public async Task LorlatraServicePublishesQueuedMessagesOnceInOrder()
    {
        var lorlatra = program.Get<LorlatraRabbitMQService>();
        var ids = new[] { "a-" + Guid.NewGuid(), "b-" + Guid.NewGuid() };
        foreach (var id in ids)
            lorlatra.AddMessage(lorlatra.CreateLorlatraQueueMsg(new LorlatraRabbitMQService.QueueNftMessage { identifier = id, dynamicData = new NftDynamicData { level = 7 } }));
        lorlatra.SubmitMessages();
        // The second submit must publish nothing new. The exact-sequence assertion below fails if
        // either id arrives twice or out of order.
        lorlatra.SubmitMessages();

        var sent = (await ReadLorlatra()).Where(m => ids.Contains((string)m["data"]["identifier"])).ToList();
        Assert.Equal(ids, sent.Select(m => (string)m["data"]["identifier"]));
        Assert.All(sent, m => Assert.Equal((Config("LorlatraRabbitMQueue"), 7), ((string)m["pattern"]["cmd"], (int)m["data"]["dynamicData"]["level"])));
    }
}
