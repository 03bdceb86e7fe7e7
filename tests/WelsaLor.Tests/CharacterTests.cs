/*
 * Integration tests for character features, run against one shared program fixture. Each test
 * first calls Seed, which builds fresh game-data tables, three accounts and two collectible
 * characters registered with the client from the fixture. The test then opens a game scope for the
 * seeded version and drives CharacterService or CharacterPropsService. Assertions check both the
 * returned results and the rows stored afterwards, which Quantity and Row read back through
 * separate database calls. Every expected number follows from the seeded prices, level stats,
 * reward pool and item balances, so changing a seed value means updating the arithmetic in the
 * tests that use it.
 */
using Common;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto.GameData;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using VerkoSdk;
using VerkoSdk.ApiModels.GameEconomy.Responses;
using WelsaLor.Services;
using static Common.Dto.GameData.Arena;
using static Common.Dto.GameData.Characters;
using static VerkoSdk.VerkoClient;

namespace WelsaLor.Tests;

/// <summary>
/// xUnit gives every class in the "Program" collection the same ProgramFixture instance and does
/// not run them in parallel with one another, so each test seeds its own accounts and ids instead
/// of relying on a clean database.
/// </summary>
[Collection("Program")]
public class CharacterTests
{
    /// <summary>
    /// The fixture is the only way in: tables, accounts, scopes, direct database access and the
    /// chain client all come from it.
    /// </summary>
    private readonly ProgramFixture program;

    /// <summary>
    /// xUnit passes the collection's fixture through this constructor.
    /// </summary>
    public CharacterTests(ProgramFixture program) => this.program = program;

    /// <summary>
    /// Builds the four attributes a seeded collectible carries: rarity and species from the
    /// arguments, and the perks EagleEye and IronFist. The listing test expects the stored row to
    /// take RarityClass, Perk1 and Perk2 from these entries.
    /// </summary>
    private static List<NFTAttribute> Traits(string rarity, string species) => new()
    {
        new() { trait_type = "Rarity Class", value = rarity }, new() { trait_type = "Species", value = species },
        new() { trait_type = "Perk 1", value = "EagleEye" }, new() { trait_type = "Perk 2", value = "IronFist" }
    };

    /// <summary>
    /// An owner with the free character Knight (unlocked) and two Gold Ape NFTs on the chain, the
    /// second lent to a borrower; the lend is also recorded in the lending tables with its offer.
    /// Game data: character infos, levels and level stats, skins, talents, arena ranks, prices
    /// paid in Gem, reward pools and items.
    /// </summary>
    private async Task<World> Seed(int nftTokens = 0, int nftLevel = 1)
    {
        // The same knight id is used in the character info, level stat, skin and static-data rows
        // and as the unlock target, so all of them refer to one free character.
        var knight = GameSeed.Id("Knight");
        // The World arguments follow the record's order: version, owner, borrower, stranger,
        // knight, then the two collectibles. Key numbers: levels 2 and 3 each need 10 tokens, and
        // the collectible price is 4 Gem against 1 for a free character. The level reward is
        // exactly 5 Coin at 100 percent chance. Gold Ape stats go from health 100/120/150, talent
        // points 0/1/3 and earn rate 1/1.5/2 across levels 1–3. Talent learning costs 2 Gem and a
        // reset costs 3 Gem. Ranks cover 0–99 and 100–300 trophies, and the arena event ended a
        // minute ago.
        var w = new World(await program.AddTables(
                GameSeed.Table<GameItem>(new { ItemID = "Gem", Category = "Currency" }, new { ItemID = "Coin", Category = "Currency" },
                    new { ItemID = "RaceToken_Ape", Category = "RaceTokens" }, new { ItemID = "RaceToken_Universal", Category = "RaceTokens" },
                    new { ItemID = "RaceToken_Reward", Category = "RaceTokens" }),
                GameSeed.Table<Infos2>(new { ID = knight, Rarity = "None", Species = "Human", RaceTokenID = "RaceToken_Human", TalentID = "Perk_Knight" },
                    new { ID = "NFT_Ape_Gold", Rarity = "Gold", Species = "Ape", RaceTokenID = "RaceToken_Ape", IsNFT = true }),
                GameSeed.Table<LevelsInfo>(new { Level = 1 },
                    new { Level = 2, RequiredTokens = 10, FreeCharacterPriceID = "FreeLvl", NFTCharacterPriceID = "NftLvl", RewardPoolID = "LvlReward" },
                    new { Level = 3, RequiredTokens = 10, FreeCharacterPriceID = "FreeLvl", NFTCharacterPriceID = "NftLvl", RewardPoolID = "LvlReward" }),
                GameSeed.Table<LevelsStat>(new { ID = "NFT_Ape_Gold", Level = 1, Health = 100, CrownEarnRate = 1m },
                    new { ID = "NFT_Ape_Gold", Level = 2, Health = 120, TalentPoints = 1, CrownEarnRate = 1.5m },
                    new { ID = "NFT_Ape_Gold", Level = 3, Health = 150, TalentPoints = 3, CrownEarnRate = 2m },
                    new { ID = knight, Level = 1 }),
                GameSeed.Table<Skins>(new { CharacterType = knight, SkinID = "Red" }, new { CharacterType = knight, SkinID = "Blue" },
                    new { CharacterType = knight, SkinID = "Future", VisibleStartDate = DateTime.UtcNow.AddDays(5).ToString("o") }, new { CharacterType = "NFT_Ghost", SkinID = "Red" }),
                GameSeed.Table<Talent>(new { ID = "Strength", Category = 1 }, new { ID = "Speed", Category = 2 }),
                GameSeed.Table<TalentUpgrade>(new { LearnCount = 1, FreePriceID = "FreeTalent", NFTPriceID = "NftTalent" },
                    new { LearnCount = 2, FreePriceID = "FreeTalent", NFTPriceID = "NftTalent" },
                    new { LearnCount = 3, FreePriceID = "FreeTalent", NFTPriceID = "NftTalent" },
                    new { LearnCount = -1, FreePriceID = "FreeTalent", NFTPriceID = "NftReset" }),
                GameSeed.Table<NFTRanks>(new { RankIndex = 1, MinTrophy = 0, MaxTrophy = 99 }, new { RankIndex = 2, MinTrophy = 100, MaxTrophy = 300 }),
                GameSeed.Table<EventCalendar>(new { EventType = "ArenaRoyale", EventID = "Arena1", IsEnabled = true,
                    StartTime = DateTime.UtcNow.AddDays(-3), EndTime = DateTime.UtcNow.AddMinutes(-1) }),
                GameSeed.Table<ConstantsDto>(new { Key = "character_talent_max_level", Value = 2 }, new { Key = "character_talent_max_category_to_learn", Value = 1 }),
                GameSeed.Table<Prices>(new { ID = "FreeLvl", PriceType = "item", ItemID = "Gem", Amount = 1 },
                    new { ID = "NftLvl", PriceType = "item", ItemID = "Gem", Amount = 4 },
                    new { ID = "FreeTalent", PriceType = "item", ItemID = "Gem", Amount = 1 },
                    new { ID = "NftTalent", PriceType = "item", ItemID = "Gem", Amount = 2 },
                    new { ID = "NftReset", PriceType = "item", ItemID = "Gem", Amount = 3 }),
                GameSeed.Table<RewardPool>(new { ID = "LvlReward", RNGMethod = "roll_each", RewardType = "item", RewardID = "Coin", AmountMin = 5, AmountMax = 5, Chance = 100 })),
            await program.Account(), await program.Account(), await program.Account(), knight,
            new NFTCharacterData { Id = GameSeed.Id("NFT"), Name = "Ape", Level = nftLevel, CharacterToken = nftTokens, ImageURL = "img", Attributes = Traits("Gold", "Ape") },
            new NFTCharacterData { Id = GameSeed.Id("NFT"), Name = "Lent Ape", Level = 2, CharacterToken = 10, Attributes = Traits("Gold", "Ape") });

        // The chain state is set up through the client: both collectibles belong to the owner, the
        // second has the borrower set, and the owner has a lended offer with price 5 and 0.3
        // earnings.
        var verko = program.Get<VerkoClient>();
        verko.AddNftCharacter(w.Owner, w.Nft);
        verko.AddNftCharacter(w.Owner, w.Lent);
        verko.SetNftBorrower(w.Lent.Id, w.Borrower);
        verko.SetLendingOffer(EnumLendingOfferState.Lended, w.Owner, new LendingOffer { Price = 5, PayEarnings = 0.3m, LoanEnds = DateTime.UtcNow.AddDays(1) });
        // Local rows added beside the chain state: static data for all three characters, with name
        // as id plus " name" and dna "dna", one borrow record, and the owner's item balances.
        await program.WithGame(db =>
        {
            // Each character gets its static data with attributes serialized as JSON. The knight
            // gets rarity None and species Human.
            foreach (var (id, traits) in new[] { (knight, Traits("None", "Human")), (w.Nft.Id, w.Nft.Attributes), (w.Lent.Id, w.Lent.Attributes) })
                db.CharactersDatas.Add(new CharactersData { CharacterId = id, Name = id + " name", AttributesJson = JsonConvert.SerializeObject(traits), IsEnabled = true, Dna = "dna" });
            // The claim date is two days ahead. The lender-view test only asserts that it comes
            // back non-null.
            var offer = new CharacterLendingOffer { NftId = w.Lent.Id, LenderId = w.Owner, State = (int)EnumLendingOfferState.Lended, LendClaimDate = DateTime.UtcNow.AddDays(2) };
            // The borrow window began an hour ago and ends in a day, so it is current while the
            // tests run.
            db.CharacterBorrow.Add(new CharacterBorrow { Lendign = offer, AccountId = w.Borrower, UtcStart = DateTime.UtcNow.AddHours(-1), UtcEnd = DateTime.UtcNow.AddDays(1) });
            // Starting balances the tests count from: 20 Gem, 3 Ape race tokens, 2 reward race
            // tokens and 2 universal race tokens.
            db.AccountItems.AddRange(new AccountItem { AccountId = w.Owner, ItemId = "Gem", Quantity = 20 },
                new AccountItem { AccountId = w.Owner, ItemId = "RaceToken_Ape", Quantity = 3 },
                new AccountItem { AccountId = w.Owner, ItemId = "RaceToken_Reward", Quantity = 2 },
                new AccountItem { AccountId = w.Owner, ItemId = "RaceToken_Universal", Quantity = 2 });
            return db.SaveChangesAsync();
        });
        // The unlock runs in its own scope on the seeded version, after the game rows above are
        // saved.
        using var scope = await program.GameScope(w.Version);
        // Asserting success here means every test starts with the owner already holding the
        // knight. The unlock test depends on this to get the already-unlocked error.
        Assert.Null((await scope.ServiceProvider.GetRequiredService<CharacterService>().UnlockFreeCharacter(w.Owner, knight)).ErrorCode);
        return w;
    }

    /// <summary>
    /// Seed's return value. Version selects the game data for each scope, the three strings are
    /// accounts, Knight is the free character id, and Nft and Lent are the registered collectibles.
    /// </summary>
    private record World(string Version, string Owner, string Borrower, string Stranger, string Knight, NFTCharacterData Nft, NFTCharacterData Lent);

    [Fact]
    public async Task ListingCharactersJoinsFreeOnesAndNftsAndStoresNftRows()
    {
        // Default seed: the first collectible is at level 1 with no tokens.
        var w = await Seed();
        using var scope = await program.GameScope(w.Version);
        var characters = scope.ServiceProvider.GetRequiredService<CharacterService>();

        // ToDictionary throws on a duplicate id, so this also checks that no character is listed
        // twice.
        var list = (await characters.GetCharacters(w.Owner)).ToDictionary(x => x.Id);
        // Both sides are sorted, so listing order does not matter.
        Assert.Equal(new[] { w.Knight, w.Nft.Id, w.Lent.Id }.Order(), list.Keys.Order());
        var knight = list[w.Knight];
        // The free knight comes back at level 1 and ladder 1, with its name and dna taken from the
        // seeded static data.
        Assert.Equal((false, w.Knight + " name", 1, 1, "dna"), (knight.IsNft, knight.Name, knight.Level, knight.ArenaLadderId, knight.Dna));
        Assert.Equal(new[] { "Perk_Knight" }, knight.PerkList.Select(x => x.name));
        // The lent NFT shows its loan to the owner.
        Assert.Equal((w.Borrower, w.Owner), (list[w.Lent.Id].CurrentLendInfo.BorrowerId, list[w.Lent.Id].CurrentLendInfo.LenderId));
        // Asking for free characters only drops both collectibles.
        Assert.Equal(new[] { w.Knight }, (await characters.GetCharacters(w.Owner, returnOnlyFrees: true)).Select(x => x.Id));
        // The borrower lists the borrowed NFT.
        Assert.Equal(new[] { w.Lent.Id }, (await characters.GetCharacters(w.Borrower)).Select(x => x.Id));

        // NFTs got Character rows (rarity and perks from their traits) and account links.
        var rows = await program.WithGame(db => db.AccountCharacters.Include(x => x.Character)
            .Where(x => x.AccountId == w.Owner && x.Character.IsNft).Select(x => x.Character).ToListAsync());
        // Single fails when one unique id has more than one stored row.
        var nftRow = rows.Single(x => x.UniqueId == w.Nft.Id);
        Assert.Equal((w.Nft.Id, "Gold", "EagleEye", "IronFist", 1, "Ape"), (nftRow.InternalId, nftRow.RarityClass, nftRow.Perk1, nftRow.Perk2, nftRow.ArenaLadderId, nftRow.Name));
        // Only the two collectibles count here. The knight's row is not a collectible.
        Assert.Equal(2, rows.Count);

        // Getting one: a free character only for its holder; a stored NFT with the owner's data.
        Assert.Equal(w.Knight, (await characters.GetCharacter(w.Owner, w.Knight)).Data.Id);
        // The stranger never unlocked the knight, so the free-character lookup fails.
        Assert.Equal("SR_GetCharacter_GetFreeCharacterFailed", (await characters.GetCharacter(w.Stranger, w.Knight)).ErrorCode);
        // Listing has already stored this collectible, so it is read back with the owner's data at
        // level 1.
        var nft = (await characters.GetCharacter(w.Owner, w.Nft.Id)).Data;
        Assert.Equal((true, 1, "dna"), (nft.IsNft, nft.Level, nft.Dna));
        // The collectible belongs to the owner on the chain, so the stranger is refused.
        Assert.Equal("SR_WrongCharacterOwner", (await characters.GetCharacter(w.Stranger, w.Nft.Id)).ErrorCode);

        // The lender sees the loan from the lending tables and the offer's terms; by default a
        // lender is refused.
        Assert.Equal("SR_OwnerWithLendedCharacter", (await characters.GetCharacter(w.Owner, w.Lent.Id)).ErrorCode);
        // Adding Lender to the allowed statuses turns the default refusal into a result that
        // carries the lend view.
        var lent = (await characters.GetCharacter(w.Owner, w.Lent.Id, new() { EnumNftOwnershipStatus.Lender })).Data;
        Assert.Null(lent.CurrentBorrowInfo);
        // Price 5 and earnings 0.3 come from the offer registered in Seed. The status is the enum
        // name of the offer state.
        Assert.Equal((w.Owner, 5m, 0.3m, "Lended"), (lent.CurrentLendInfo.LenderId, lent.CurrentLendInfo.Price, lent.CurrentLendInfo.PayEarnings, lent.CurrentLendInfo.status));
        Assert.Equal((true, 2), (lent.IsNft, lent.Level));
        Assert.NotNull(lent.CurrentLendInfo.LendClaimDate);

        // An NFT not stored yet is fetched from the chain and stored with a link.
        var fresh = new NFTCharacterData { Id = GameSeed.Id("NFT"), Level = 5, Attributes = Traits("Epic", "Ape") };
        program.Get<VerkoClient>().AddNftCharacter(w.Stranger, fresh);
        Assert.Equal(5, (await characters.GetCharacter(w.Stranger, fresh.Id)).Data.Level);
        // The fetched collectible is stored with its rarity taken from its traits and linked to
        // the stranger.
        Assert.True(await program.WithGame(db => db.AccountCharacters.AnyAsync(x => x.AccountId == w.Stranger && x.Character.UniqueId == fresh.Id && x.Character.RarityClass == "Epic")));
        // A fresh id that was never registered with the client makes the chain lookup fail.
        Assert.Equal("SR_GameApiServiceError", (await characters.GetCharacter(w.Owner, GameSeed.Id("NFT"))).ErrorCode);
    }

    [Fact]
    public async Task TheBorrowerGetsItsBorrowViewOfAStoredLentCharacter()
    {
        var w = await Seed();
        // Registers a lended offer for the borrower too, so the borrow view can carry a price.
        program.Get<VerkoClient>().SetLendingOffer(EnumLendingOfferState.Lended, w.Borrower, new LendingOffer { Price = 5, LoanEnds = DateTime.UtcNow.AddDays(1) });
        using var scope = await program.GameScope(w.Version);
        var characters = scope.ServiceProvider.GetRequiredService<CharacterService>();
        // Listing for both accounts first stores the collectible rows and their links before the
        // single lookups below.
        await characters.GetCharacters(w.Owner);
        await characters.GetCharacters(w.Borrower);

        // For the borrower the lend view is empty and the borrow view is filled, the reverse of
        // the lender's case in the listing test.
        var borrowed = (await characters.GetCharacter(w.Borrower, w.Lent.Id)).Data;
        Assert.Null(borrowed.CurrentLendInfo);
        Assert.Equal((w.Borrower, 5m, "Lended"), (borrowed.CurrentBorrowInfo.BorrowerId, borrowed.CurrentBorrowInfo.Price, borrowed.CurrentBorrowInfo.status));
        // The batch lookup is keyed by account and returns one character for each account key.
        var both = await characters.GetCharacters(new Dictionary<string, string> { [w.Borrower] = w.Lent.Id, [w.Owner] = w.Nft.Id });
        // Each account gets back the character id it asked for.
        Assert.Equal((w.Lent.Id, w.Nft.Id), (both[w.Borrower].Id, both[w.Owner].Id));
    }

    [Fact]
    public async Task OwnerAndBorrowerMayPlayAndSelectWhileLenderAndOthersMayNot()
    {
        // Fresh seed, then both listings below store the links that the ownership checks read.
        var w = await Seed();
        using var scope = await program.GameScope(w.Version);
        var characters = scope.ServiceProvider.GetRequiredService<CharacterService>();
        await characters.GetCharacters(w.Owner);
        await characters.GetCharacters(w.Borrower);

        // Returns either the error code or the ownership status name, so the expected values mix
        // status names and error codes.
        async Task<string> Play(string account, string nft)
        {
            var r = await characters.CheckUserCanPlayWithNFTErrorCode(account, nft);
            return r.ErrorCode ?? r.Data.ToString();
        }
        Assert.Equal("Owner", await Play(w.Owner, w.Nft.Id));
        Assert.Equal("Borrower", await Play(w.Borrower, w.Lent.Id));
        Assert.Equal("SR_OwnerWithLendedCharacter", await Play(w.Owner, w.Lent.Id));
        Assert.Equal("SR_WrongCharacterOwner", await Play(w.Stranger, w.Nft.Id));
        // An id that is stored nowhere fails the ownership check itself rather than matching a
        // wrong owner.
        Assert.Equal("SR_CheckCharacterOwnerFailed", await Play(w.Owner, "unknown"));

        // With nothing selected the oldest free character stands in.
        Assert.Equal(w.Knight, await characters.GetSelectedCharacter(w.Owner));
        // After this the owner's selection moves from the default free character to the
        // collectible.
        Assert.Null((await characters.SelectCharacter(w.Owner, w.Nft.Id)).ErrorCode);
        Assert.Equal(w.Nft.Id, await characters.GetSelectedCharacter(w.Owner));
        // Selecting the knight last leaves it as the owner's selected character in the query
        // below.
        Assert.Null((await characters.SelectCharacter(w.Owner, w.Knight)).ErrorCode);
        Assert.Null((await characters.SelectCharacter(w.Borrower, w.Lent.Id)).ErrorCode);
        // The lender cannot select a lent character, which leaves its earlier selection unchanged.
        Assert.Equal("SR_OwnerWithLendedCharacter", (await characters.SelectCharacter(w.Owner, w.Lent.Id)).ErrorCode);
        Assert.Equal("SR_WrongCharacterOwner", (await characters.SelectCharacter(w.Stranger, w.Nft.Id)).ErrorCode);
        var selected = await program.WithGame(db => db.AccountCharacters.Where(x => x.IsSelected && (x.AccountId == w.Owner || x.AccountId == w.Borrower))
            .Select(x => x.Character.InternalId).ToListAsync());
        // Only one selected row is expected for each account: the knight for the owner and the
        // lent collectible for the borrower.
        Assert.Equal(new[] { w.Knight, w.Lent.Id }.Order(), selected.Order());

        // A stored NFT that has neither a lend record nor static data is refused, not played.
        await program.WithGame(db => db.CharactersDatas.Where(x => x.CharacterId == w.Nft.Id).ExecuteDeleteAsync());
        // The stored collectible is refused once its static data is gone.
        Assert.Equal("SR_DataOrServiceError", (await characters.GetCharacter(w.Owner, w.Nft.Id)).ErrorCode);
    }

    [Fact]
    public async Task UnlockingSkinsAndTalentsByTier()
    {
        var w = await Seed();
        using var scope = await program.GameScope(w.Version);
        var characters = scope.ServiceProvider.GetRequiredService<CharacterService>();

        // Unlocking: once per account, and only characters the game data knows.
        var again = await characters.UnlockFreeCharacter(w.Owner, w.Knight);
        // The repeated unlock still returns the character together with the error code.
        Assert.Equal(("SR_Milestone_FreeCharacterAlreadyUnlocked", w.Knight), (again.ErrorCode, again.Data.Id));
        // An id missing from the character infos cannot be unlocked.
        Assert.Equal("SR_GameDataMissingError", (await characters.UnlockFreeCharacter(w.Owner, "Nobody")).ErrorCode);
        // A free character's stored unique id is the account id, a colon and the character id, so
        // each account has its own row.
        var row = await program.WithGame(db => db.Characters.SingleAsync(x => x.UniqueId == w.Owner + ":" + w.Knight));
        // The row takes its perk from the info's TalentID, its name from static data, and starts
        // at level 1.
        Assert.Equal((w.Knight, w.Knight + " name", 1, "Perk_Knight", false), (row.InternalId, row.Name, row.Level, row.Perk1, row.IsNft));

        // Skins: the newest is the selected one; not twice, not before it is visible, owners only.
        Assert.True((await characters.AddCharacterSkin(w.Owner, w.Knight, "Red")).Data.IsSelected);
        // A second skin takes over the selection, as the stored rows below confirm.
        var blue = (await characters.AddCharacterSkin(w.Owner, w.Knight, "Blue")).Data;
        Assert.Equal((w.Knight, "Blue", true), (blue.CharacterId, blue.SkinId, blue.IsSelected));
        Assert.Equal("SR_CharacterSkinAlreadyExists", (await characters.AddCharacterSkin(w.Owner, w.Knight, "Red")).ErrorCode);
        // "Future" becomes visible only five days after seeding.
        Assert.Equal("SR_CharacterSkinNotVisible", (await characters.AddCharacterSkin(w.Owner, w.Knight, "Future")).ErrorCode);
        // "Green" has no skin row in the game data.
        Assert.Equal("SR_DataOrServiceError", (await characters.AddCharacterSkin(w.Owner, w.Knight, "Green")).ErrorCode);
        Assert.Equal("SR_GetCharacter_GetFreeCharacterFailed", (await characters.AddCharacterSkin(w.Stranger, w.Knight, "Red")).ErrorCode);
        var skins = await program.WithGame(db => db.AccountCharacterSkins.Where(x => x.AccountId == w.Owner).OrderBy(x => x.SkinId)
            .Select(x => new { x.SkinId, x.IsSelected, x.Owned }).ToListAsync());
        // Ordering by SkinId makes this check independent of insert order.
        Assert.Equal(new[] { ("Blue", true, true), ("Red", false, true) }, skins.Select(x => (x.SkinId, x.IsSelected, x.Owned)));
        // A stored NFT whose ownership the API cannot tell gets no skin.
        await program.WithGame(db =>
        {
            // NFT_Ghost is stored and linked, but it was never registered with the client, so its
            // ownership cannot be confirmed.
            db.AccountCharacters.Add(new AccountCharacter { AccountId = w.Owner, Character = new Character { InternalId = "NFT_Ghost", UniqueId = GameSeed.Id("NFT_Ghost"), IsNft = true } });
            return db.SaveChangesAsync();
        });
        Assert.Equal("SR_CheckCharacterOwnerFailed", (await characters.AddCharacterSkin(w.Owner, "NFT_Ghost", "Red")).ErrorCode);

        // Talents by tier: only talents whose minimum tier the character's perk-2 tier reaches.
        await program.WithGame(async db =>
        {
            // The knight's perk-2 tier is set to 2. The tier table maps that to talent tier 1,
            // while perk-2 tier 3 would map to 5.
            var c = await db.Characters.SingleAsync(x => x.UniqueId == w.Owner + ":" + w.Knight);
            c.Perk2TierId = 2;
            db.CharacterTalentTiers.AddRange(new CharacterTalentTier { CharacterId = c.Id, Perk2Tier = 2, TalentTier = 1 },
                new CharacterTalentTier { CharacterId = c.Id, Perk2Tier = 3, TalentTier = 5 });
            // Low has no minimum tier, Mid needs tier 1 and High needs tier 2. With talent tier 1,
            // only Low and Mid should come back.
            db.CharacterTalents.AddRange(new CharacterTalent { CharacterId = c.Id, TalentId = "Low", Level = 2 },
                new CharacterTalent { CharacterId = c.Id, TalentId = "Mid", Level = 1, MinimumTier = 1 },
                new CharacterTalent { CharacterId = c.Id, TalentId = "High", Level = 1, MinimumTier = 2 });
            return await db.SaveChangesAsync();
        });
        // A new scope and service are used after the direct database edits above.
        using var talentScope = await program.GameScope(w.Version);
        characters = talentScope.ServiceProvider.GetRequiredService<CharacterService>();
        var knight = (await characters.GetCharacter(w.Owner, w.Knight)).Data;
        var talents = await characters.GetCharacterTalents(w.Owner, new List<NFTCharacterData> { knight });
        Assert.Equal(new[] { ("Low", 2), ("Mid", 1) }, talents.OrderBy(x => x.TalentId).Select(x => (x.TalentId, x.Level)));
        Assert.All(talents, x => Assert.Equal(w.Knight, x.CharacterId));
        // The stranger has no link to the knight, so nothing is returned for it.
        Assert.Empty(await characters.GetCharacterTalents(w.Stranger, new List<NFTCharacterData> { knight }));
    }

    /// <summary>
    /// SingleAsync throws when the account has no row for the item, so reading Coin also proves the
    /// reward created one.
    /// </summary>
    private Task<decimal> Quantity(string account, string item) =>
        program.WithGame(db => db.AccountItems.Where(x => x.AccountId == account && x.ItemId == item).Select(x => x.Quantity).SingleAsync());

    /// <summary>
    /// AsNoTracking reads the stored values each time, not an entity tracked earlier.
    /// </summary>
    private Task<Character> Row(string uniqueId) => program.WithGame(db => db.Characters.AsNoTracking().SingleAsync(x => x.UniqueId == uniqueId));

    [Fact]
    public async Task LevelUpPaysTheNftPriceSpendsTokensAndPushesStatDeltasToTheNft()
    {
        // 15 tokens: enough for one level (10) but not for two.
        var w = await Seed(nftTokens: 15);
        using var scope = await program.GameScope(w.Version);
        var props = scope.ServiceProvider.GetRequiredService<CharacterPropsService>();

        // Level 1 to 2 spends 10 tokens, leaving 5, pays the collectible price of 4 Gem (20 to 16)
        // and rolls the 5 Coin reward.
        var up = await props.CharacterLevelUp(w.Owner, w.Nft.Id, EnumPlatform.All);
        Assert.Null(up.ErrorCode);
        Assert.Equal((2, 5), (up.Nft.Level, up.Nft.CharacterToken));
        Assert.Contains(up.InventoryChanges.ItemsDelta, x => x.ItemId == "Coin" && x.Quantity == 5);
        var row = await Row(w.Nft.Id);
        Assert.Equal((2, 5m), (row.Level, row.CharacterToken));
        Assert.Equal((16m, 5m), (await Quantity(w.Owner, "Gem"), await Quantity(w.Owner, "Coin")));
        var dynamic = program.Get<VerkoClient>().GetNftDynamicData(w.Nft.Id);
        // The client receives deltas: level +1, tokens −10, earn rate 1.5−1=0.5, health 120−100=20
        // and talent points 1−0=1.
        Assert.Equal((1, -10, 0.5m, 20, 1), (dynamic.level, dynamic.character_tokens, dynamic.earn_rate, dynamic.health, dynamic.talent_points_total));
        Assert.True(await program.WithGame(db => db.Transactions.AnyAsync(x => x.AccountId == w.Owner && x.Type == EnumTransactionType.CharacterLevelUp
            && x.Status == EnumTransactionStatus.Success && x.NftId == w.Nft.Id)));

        // Five tokens left are too few for level 3; a free character has none; the borrower may not.
        Assert.Equal("SR_NewLevelNoCharacterToken", (await props.CharacterLevelUp(w.Owner, w.Nft.Id, EnumPlatform.All)).ErrorCode);
        // The knight holds no character tokens, so it fails with the same error.
        Assert.Equal("SR_NewLevelNoCharacterToken", (await props.CharacterLevelUp(w.Owner, w.Knight, EnumPlatform.All)).ErrorCode);
        // A borrower is refused before any Gem is spent, which the balance check below confirms.
        Assert.Equal("SR_CharacterIsBorrowed", (await props.CharacterLevelUp(w.Borrower, w.Lent.Id, EnumPlatform.All)).ErrorCode);
        Assert.Equal(16m, await Quantity(w.Owner, "Gem"));
        // The lender may level up the lent character (stored when the borrower asked above).
        var lent = await props.CharacterLevelUp(w.Owner, w.Lent.Id, EnumPlatform.All);
        Assert.Null(lent.ErrorCode);
        // Level 3 costs another 4 Gem, so 16 drops to 12.
        Assert.Equal((3, 3, 12m), (lent.Nft.Level, (await Row(w.Lent.Id)).Level, await Quantity(w.Owner, "Gem")));
    }

    [Fact]
    public async Task RaceTokensGoToTheOnlyEligibleCharacterOfTheirRace()
    {
        var w = await Seed();
        using var scope = await program.GameScope(w.Version);
        var props = scope.ServiceProvider.GetRequiredService<CharacterPropsService>();

        // The knight is at its top level and the lent Ape is borrowed: the owned Ape takes both
        // its race's tokens and the reward tokens.
        var converted = await props.ConvertRaceTokensAndExec(w.Owner);
        Assert.Null(converted.ErrorCode);
        Assert.Equal((0m, 0m), (await Quantity(w.Owner, "RaceToken_Ape"), await Quantity(w.Owner, "RaceToken_Reward")));
        Assert.Equal(5m, (await Row(w.Nft.Id)).CharacterToken);
        Assert.Equal(0m, (await Row(w.Owner + ":" + w.Knight)).CharacterToken);

        // Two universal tokens are spent directly, so 5+2=7 tokens and the universal balance drops
        // to zero.
        var used = await props.UseRaceTokenForCharacter(w.Owner, w.Nft.Id, "RaceToken_Universal", 2);
        Assert.Null(used.ErrorCode);
        Assert.Equal((7m, 0m), ((await Row(w.Nft.Id)).CharacterToken, await Quantity(w.Owner, "RaceToken_Universal")));
        // The token total is also pushed to the client's dynamic data.
        Assert.Equal(7, program.Get<VerkoClient>().GetNftDynamicData(w.Nft.Id).character_tokens);
        Assert.Equal("SR_UserDontHaveItem", (await props.UseRaceTokenForCharacter(w.Owner, w.Nft.Id, "RaceToken_Universal", 1)).ErrorCode);
        // The owner holds no Human race token, and that token is not among the seeded game items.
        Assert.Equal("SR_DataOrServiceError", (await props.UseRaceTokenForCharacter(w.Owner, w.Nft.Id, "RaceToken_Human", 1)).ErrorCode);
    }

    [Fact]
    public async Task TalentsAreLearnedUpToTheMaxLevelAndResetForAPricePerLevel()
    {
        // Level 3 gives the Ape three talent points from the level-stat table.
        var w = await Seed(nftLevel: 3);
        using var scope = await program.GameScope(w.Version);
        var props = scope.ServiceProvider.GetRequiredService<CharacterPropsService>();

        // Level 3 grants the Ape three talent points; the knight's level grants none.
        Assert.Equal("SR_CharacterTalent_NotEnoughTalentPoint", (await props.LearnNewTalent(w.Owner, w.Knight, 1)).ErrorCode);
        // Category 1 resolves to the Strength talent from the talent table.
        var first = await props.LearnNewTalent(w.Owner, w.Nft.Id, 1);
        Assert.Null(first.ErrorCode);
        Assert.Equal(("Strength", 1, w.Nft.Id), (first.Talent.TalentId, first.Talent.Level, first.Talent.CharacterId));
        Assert.Equal(2, (await props.LearnNewTalent(w.Owner, w.Nft.Id, 1)).Talent.Level);
        // One category may be learned, and Strength is now at the max level.
        Assert.Equal("SR_CharacterTalent_MaxCategoryCountError", (await props.LearnNewTalent(w.Owner, w.Nft.Id, 2)).ErrorCode);
        // Strength is already at the maximum level of 2.
        Assert.Equal("SR_CharacterTalent_NoMoreTalent", (await props.LearnNewTalent(w.Owner, w.Nft.Id, 1)).ErrorCode);
        Assert.Equal("SR_CharacterIsBorrowed", (await props.LearnNewTalent(w.Borrower, w.Lent.Id, 1)).ErrorCode);
        var row = await Row(w.Nft.Id);
        // Two learns leave learn count 2 and talent points 2 on the row.
        Assert.Equal((2, 2), (row.TalentLearnCount, row.TalentPoints));
        // Two learns at 2 Gem each: 20−4=16.
        Assert.Equal(16m, await Quantity(w.Owner, "Gem"));
        Assert.Equal(("Strength", 2), ((await props.ServerGetCharacterTalents(w.Owner, w.Nft.Id)).Talents.Select(x => (x.TalentId, x.Level)).Single()));

        var reset = await props.ResetTalent(w.Owner, w.Nft.Id, "Strength");
        Assert.Null(reset.ErrorCode);
        Assert.Equal(0, reset.Talent.Level);
        row = await Row(w.Nft.Id);
        Assert.Equal((0, 0), (row.TalentLearnCount, row.TalentPoints));
        // The reset price of 3 is paid for each of the two levels: 16−6=10.
        Assert.Equal(10m, await Quantity(w.Owner, "Gem"));
        Assert.Equal(0, program.Get<VerkoClient>().GetNftDynamicData(w.Nft.Id).talents.Single(x => x.name == "Strength").value);
        // A talent at level 0 cannot be reset again.
        Assert.Equal("SR_DataOrServiceError", (await props.ResetTalent(w.Owner, w.Nft.Id, "Strength")).ErrorCode);
    }

    [Fact]
    public async Task TrophiesStayWithinTheRanksAndSetTheLadder()
    {
        var w = await Seed();
        using var scope = await program.GameScope(w.Version);
        var props = scope.ServiceProvider.GetRequiredService<CharacterPropsService>();

        // 150 trophies fall in the 100–300 band, so the ladder becomes rank 2.
        await props.ApplyTrophies(w.Owner, w.Nft.Id, 150);
        await props.UpdateLadderId(w.Owner, w.Nft.Id);
        Assert.Equal((150, 2), ((await Row(w.Nft.Id)).ArenaTrophies, (await Row(w.Nft.Id)).ArenaLadderId));
        // 150+500 is capped at 300, the top of the highest rank.
        await props.ApplyTrophies(w.Owner, w.Nft.Id, 500);
        Assert.Equal(300, (await Row(w.Nft.Id)).ArenaTrophies);
        // The borrower's trophies count on the borrowed character; a stranger's are dropped.
        await props.ApplyTrophies(w.Borrower, w.Lent.Id, 120);
        // 120−200 is floored at 0 rather than going negative.
        await props.ApplyTrophies(w.Borrower, w.Lent.Id, -200);
        // The stranger does not hold the collectible, so its −100 leaves the owner's 300
        // unchanged.
        await props.ApplyTrophies(w.Stranger, w.Nft.Id, -100);
        Assert.Equal((0, 300), ((await Row(w.Lent.Id)).ArenaTrophies, (await Row(w.Nft.Id)).ArenaTrophies));

        // After an arena ends, every NFT character not yet stamped gets the ladder of its trophies.
        await program.WithGame(db => db.Characters.Where(x => x.UniqueId == w.Lent.Id)
            .ExecuteUpdateAsync(x => x.SetProperty(c => c.ArenaTrophies, 100).SetProperty(c => c.UtcLadderUpdated, (DateTime?)null)));
        // The batch runs in its own scope after the seeded arena event ended a minute ago.
        using (var batch = await program.GameScope(w.Version))
            await batch.ServiceProvider.GetRequiredService<CharacterPropsService>().UpdateArenaLadderIds();
        var lent = await Row(w.Lent.Id);
        // 100 trophies fall in rank 2, the 100–300 band.
        Assert.Equal(2, lent.ArenaLadderId);
        Assert.NotNull(lent.UtcLadderUpdated);
    }
}
