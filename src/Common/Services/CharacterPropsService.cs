/*
 * Handles character progression: level-ups, race-token conversion and use, learning and resetting
 * talents, arena trophies and ladder ranks, plus two helpers for rarity filters and level ranges.
 * Most changes follow one path: load or create the account character through CharacterService,
 * check it against game data tables from IGameDataService, and describe the cost and effects in a
 * StoreServiceDto (burns, rewards, price and reward pools, character data changes, mission
 * scores). That DTO goes to StoreService.ManageUserResources, and only when that succeeds is the
 * shared GameContext saved and the character read back. The arena methods skip the store and
 * change tracked Character entities directly before saving. ConvertRaceTokens only fills a DTO;
 * ConvertRaceTokensAndExec sends it to the store.
 */
using WelsaLor.Data;
using WelsaLor.Services;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.Character;
using static Common.Dto.GameData.Arena;
using Common.Dto.Store;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VerkoSdk.ApiModels.GameEconomy;
using static VerkoSdk.VerkoClient;
using static Common.Dto.Store.StoreServiceDto;

namespace Common.Services
{
    public class CharacterPropsService
    {
        private readonly CharacterService characterService;
        private readonly ILogger<CharacterPropsService> logger;
        private readonly IGameDataService gameDataService;
        private readonly StoreService storeService;
        private readonly GameInventoryService gameInventoryService;
        private readonly GameEventService gameEventService;
        private readonly MissionService missionService;
        /// <summary>
        /// Shared unit of work. Entities loaded through it, including the character returned by
        /// CreateIfNotExists, are changed in place and written by the SaveChangesAsync calls in
        /// this class.
        /// </summary>
        private readonly GameContext dbContext;

        public CharacterPropsService(GameContext dbContext, CharacterService characterService, ILogger<CharacterPropsService> logger, IGameDataService gameDataService, StoreService storeService, GameInventoryService gameInventoryService, GameEventService gameEventService, MissionService missionService)
        {
            this.dbContext = dbContext;
            this.characterService = characterService;
            this.logger = logger;
            this.gameDataService = gameDataService;
            this.storeService = storeService;
            this.gameInventoryService = gameInventoryService;
            this.gameEventService = gameEventService;
            this.missionService = missionService;
        }

        /// <summary>
        /// Raises a character to the next level defined in the level table. The NFT view's token
        /// balance must cover that level's required tokens, and the store charges the level's price
        /// pool and grants its reward pool.
        /// </summary>
        public async Task<UpgradeCharacterResponse> CharacterLevelUp(string accountId, string characterId, EnumPlatform platform)
        {
            // Both the owner and the lender may level up. Borrowers are excluded.
            var allowedStatuses = new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Owner, EnumNftOwnershipStatus.Lender };
            // Gives the database record of the character, creating it if needed. Its Level and
            // CharacterToken fields are changed below.
            var getAccountCharacterResponse = await characterService.CreateIfNotExists(accountId, characterId, allowedStatuses);
            if (getAccountCharacterResponse.IsError())
            {
                return new UpgradeCharacterResponse
                {
                    ErrorCode = getAccountCharacterResponse.ErrorCode
                };
            }
            var accountCharacter = getAccountCharacterResponse.Data.Character;

            // Gives the NFT-side view of the character, which is treated as the authority for
            // level and token balance.
            var nftInfoResponse = await characterService.GetCharacter(accountId, characterId, allowedStatuses);
            if (nftInfoResponse.IsError())
            {
                return new UpgradeCharacterResponse
                {
                    ErrorCode = nftInfoResponse.ErrorCode
                };
            }
            var nftInfo = nftInfoResponse.Data;

            // When the two sources disagree, the database level is overwritten with the NFT level.
            // The change is written only by the SaveChangesAsync after a successful store call.
            if (nftInfo.Level != accountCharacter.Level)
            {
                logger.LogWarning("CharacterLevelUp. diff character levels, character: " + accountCharacter.UniqueId);
                accountCharacter.Level = nftInfo.Level;
            }

            var levelInfos = await gameDataService.GetCharacterLevelInfos();
            // Picks the lowest table level above the current one. With current level 3 and table
            // levels 1..10 this is 4; if the table jumps from 3 to 6, it is 6.
            var newLevel = levelInfos
                .Where(x => x.Level > accountCharacter.Level)
                .OrderBy(x => x.Level)
                .FirstOrDefault();
            if (newLevel == null)
            {
                logger.LogInformation($"CharacterLevelUp error: character {characterId} hasn't yet achieved new level");
                return new UpgradeCharacterResponse
                {
                    ErrorCode = "SR_NewLevelNotAchieved"
                };
            }

            // Level gain to apply. It is 1 for consecutive table levels, or larger when the table
            // skips levels (3 to 6 gives 3).
            var levelDelta = newLevel.Level - accountCharacter.Level;
            // Negative, so the character data change spends the required tokens. For example, 50
            // required tokens gives -50.
            var characterTokenDelta = -newLevel.RequiredTokens;
            // Syncs the stored token balance from the NFT view before the check below.
            accountCharacter.CharacterToken = (decimal)nftInfo.CharacterToken;

            if (accountCharacter.CharacterToken < newLevel.RequiredTokens)
            {
                return new UpgradeCharacterResponse
                {
                    ErrorCode = "SR_NewLevelNoCharacterToken"
                };
            }

            // Optional discount on the items burned by an upgrade. It applies only when the
            // constant exists and casts to 1.
            var constants = await gameDataService.GetConstants();
            var burnMultipliers = new Dictionary<string, decimal>();
            if (constants.TryGetValue("character_upgrade_discount_event_logic_enabled", out var logicToggle) && (int)logicToggle == 1)
            {
                // Each currently active discount event is read, and its percent comes from the
                // event's setup stat.
                var upgradeDiscountEvents = await gameEventService.GetActualEventsByType("UpgradeCostDiscountEvent");
                foreach (var upgradeEvent in upgradeDiscountEvents)
                {
                    var discountSetup = await gameDataService.GetEventSetup(upgradeEvent.EventID, "event_upgradecost_discount_rate");
                    // Events with a missing or non-integer rate are logged and skipped, so they
                    // add no multiplier.
                    if (discountSetup == null || !int.TryParse(discountSetup.StatValue, out int discountPercent))
                    {
                        logger.LogError("CharacterLevelUp event setup not found for " + upgradeEvent.EventID);
                        continue;
                    }
                    // Turns a percent into a burn multiplier using decimal division. 20 gives 1 -
                    // 0.2 = 0.8, and 100 gives 0.
                    var discountMultipler = 1 - discountPercent / 100m;
                    foreach (var itemId in EconomyConstants.CHARACTER_UPGRADE_ITEMS)
                    {
                        // With several events, each upgrade item keeps the largest multiplier
                        // seen. Events of 20% and 50% give 0.8 and 0.5, and 0.8 is stored.
                        if (!burnMultipliers.TryGetValue(itemId, out var currentMultiplier) || currentMultiplier < discountMultipler)
                        {
                            burnMultipliers[itemId] = discountMultipler;
                        }
                    }
                }
            }

            // NFT characters and free characters have separate price pools for the same level.
            var newLevelPriceId = nftInfo.IsNft ? newLevel.NFTCharacterPriceID : newLevel.FreeCharacterPriceID;
            // Records the character, its rarity class and the target level with the transaction.
            var transactionParams = new AccountTransactionParams(characterId, accountCharacter.RarityClass, $"{newLevel.Level}");
            var storeServiceDto = new StoreServiceDto(
                accountId, characterId,
                "Level-up item used on Character " + characterId,
                EnumTransactionType.CharacterLevelUp,
                platform,
                transactionParams);
            // One pick from the level's reward pool and one charge from its price pool.
            storeServiceDto.RewardPools.Add(new RewardPool(newLevel.RewardPoolID, 1));
            storeServiceDto.PricePools.Add(new PricePool(newLevelPriceId, 1));
            // Applies the level gain and the token spend computed above to this character.
            storeServiceDto.CharacterDataChanges.Add(new ChangeCharacterDataDto
            {
                Id = characterId,
                LevelChange = levelDelta,
                TokenChange = characterTokenDelta
            });
            // Counts one upgrade and reports the level reached, for missions that track either.
            storeServiceDto.MissionParameters.AddScore("meta_character_upgrade_count", 1);
            storeServiceDto.MissionParameters.AddScore("meta_character_upgrade_to_level", newLevel.Level);
            // Sends the discount multipliers to the store. With no active discounts this is an
            // empty list.
            storeServiceDto.BurnItemMultipliers = burnMultipliers.Select(x => new ItemMultiplier(x.Key, x.Value, needToConvertInteger: true)).ToList();
            var storeResult = await storeService.ManageUserResources(storeServiceDto);
            // On a store failure, nothing is saved here, and the store's error and parameters go
            // back to the caller.
            if (storeResult.IsError())
            {
                return new UpgradeCharacterResponse
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            // Saves the tracked character changes, including any level resync from above, only
            // after the store succeeded.
            await dbContext.SaveChangesAsync();
            var response = new UpgradeCharacterResponse();
            response.InventoryChanges = storeResult.Data;
            // Reads the character again so the response carries its state after the upgrade.
            var nftInfoResponseAfter = await characterService.GetCharacter(accountId, characterId, allowedStatuses);   //get character data to return
            response.Nft = nftInfoResponseAfter.Data;
            return response;
        }

        #region races token

        /// <summary>
        /// Runs race-token conversion for an account and executes the result. ConvertRaceTokens
        /// fills the DTO in place, so the same object goes to the store.
        /// </summary>
        public async Task<BaseResponse<InventoryChanges>> ConvertRaceTokensAndExec(string accountId)
        {
            // No character id or transaction params: ApplyRaceTokenItem sets NftId later when it
            // targets a character.
            var storeServicDto = new StoreServiceDto(accountId, null, "Managing RaceTokens", EnumTransactionType.ManageRaceTokens, EnumPlatform.All, null);
            await ConvertRaceTokens(storeServicDto);

            return await storeService.ManageUserResources(storeServicDto);
        }

        /// <summary>
        /// Adds to storeServiceDto the burns, rewards and character token changes that turn the
        /// account's RaceTokens items into progress. It does not call the store itself.
        /// </summary>
        public async Task<BaseResponse<StoreServiceDto>> ConvertRaceTokens(StoreServiceDto storeServiceDto)
        {
            // Lists the account's items in the RaceTokens group.
            var raceTokensResponse = await gameInventoryService.GetUserItems(storeServiceDto.AccountId, "RaceTokens");
            if (raceTokensResponse.IsError())
            {
                return new BaseResponse<StoreServiceDto>
                {
                    ErrorCode = raceTokensResponse.ErrorCode,
                    MessageParameters = raceTokensResponse.MessageParameters
                };
            }

            // Entries with a quantity below 1 are ignored, because quantities are later truncated
            // to whole tokens.
            var racetokens = raceTokensResponse.Data.Where(x => x != null && x.Quantity >= 1M).ToList();
            if (racetokens == null || racetokens.Count == 0)
            {
                // Having no tokens is not an error. The response has no Data and the DTO is
                // unchanged.
                return new BaseResponse<StoreServiceDto>();
            }

            var characters = await characterService.GetCharacters(storeServiceDto.AccountId);
            if (characters.Count == 0)
            {
                return new BaseResponse<StoreServiceDto>
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            await gameDataService.GetCharacterInfos2();
            // Groups characters that can still gain tokens by race token id. Borrowed characters,
            // characters already at max level and characters without character info are left out.
            var charactersByRaceToken = new Dictionary<string, List<NFTCharacterData>>();
            foreach (var ch in characters)
            {
                int maxLevel = await gameDataService.GetCharacterMaxLevel(ch);
                if (ch.CurrentBorrowInfo == null && ch.Level < maxLevel)
                {
                    var characterInfo = await gameDataService.GetCharacterInfo(ch);

                    if (characterInfo != null)
                    {
                        if (!charactersByRaceToken.ContainsKey(characterInfo.RaceTokenID))
                        {
                            charactersByRaceToken.Add(characterInfo.RaceTokenID, new List<NFTCharacterData>());
                        }

                        charactersByRaceToken[characterInfo.RaceTokenID].Add(ch);
                    }
                }
            }

            // Parallel lists: keys[i] is a race token id and weights[i] is how many eligible
            // characters use it. DistributeRaceTokens removes the entries it picks, so both lists
            // shrink.
            var keys = charactersByRaceToken.Keys.ToList();
            var weights = charactersByRaceToken.Values.Select(x => x.Count).ToList();

            var seedTime = DateTime.UtcNow;
            // One generator, seeded from the current time, serves every draw in this call.
            var random = new Random((int)seedTime.Ticks);
            foreach (var raceToken in racetokens)
            {
                // Generic reward tokens are split across the races of the eligible characters.
                if (raceToken.Name == "RaceToken_Reward")
                {
                    var tokens = DistributeRaceTokens((int)raceToken.Quantity, keys, weights, random);
                    foreach (var token in tokens)
                    {
                        // Every name returned by DistributeRaceTokens comes from keys, so this
                        // lookup finds an entry.
                        var raceCharacters = charactersByRaceToken[token.Name];
                        if (raceCharacters.Count > 1)
                        {
                            // When several characters share the race, the reward tokens are
                            // swapped for that race's own token item and left for the player to
                            // assign.
                            ChangeRandomRaceTokenToRaceToken(storeServiceDto, raceToken.Name, token.Quantity, token.Name);
                        }
                        else if (raceCharacters.Count == 1)
                        {
                            // When only one character has the race, the tokens go straight to it
                            // as character tokens.
                            ApplyRaceTokenItem(storeServiceDto, raceCharacters[0].Id, raceToken.Name, token.Quantity);
                        }
                    }
                }
                else
                {
                    // A race-specific token is applied automatically only when exactly one
                    // eligible character uses it. Otherwise it stays in the inventory.
                    if (charactersByRaceToken.ContainsKey(raceToken.Name))
                    {
                        var raceCharacters = charactersByRaceToken[raceToken.Name];
                        if (raceCharacters.Count == 1)
                        {
                            ApplyRaceTokenItem(storeServiceDto, raceCharacters[0].Id, raceToken.Name, raceToken.Quantity);
                        }
                    }
                }
            }

            return new BaseResponse<StoreServiceDto> { Data = storeServiceDto };
        }

        /// <summary>
        /// Splits amount tokens across 1 to 3 race keys, chosen by weight. It returns one
        /// PlayerItem per chosen key, and the quantities add up to amount.
        /// </summary>
        private List<PlayerItem> DistributeRaceTokens(int amount, List<string> keys, List<int> weights, Random random)
        {
            var items = new List<PlayerItem>();
            // With no eligible races, nothing is distributed.
            if (keys.Count == 0)
            {
                return items;
            }

            int tokenKindCount = 0;
            // The number of kinds depends on the key count. It is 1 for a single key or 5 tokens
            // or fewer, 1 or 2 at random for two keys, 2 for 3 to 9 keys, and 3 for 10 or more. In
            // each case the count is no more than both amount and keys.Count.
            if (keys.Count == 1 || amount <= 5)
            {
                tokenKindCount = 1;
            }
            else if (keys.Count < 3)
            {
                // Next(1, 3) returns 1 or 2.
                tokenKindCount = random.Next(1, 3);
            }
            else if (keys.Count < 10)
            {
                tokenKindCount = 2;
            }
            else
            {
                tokenKindCount = 3;
            }

            // Each chosen kind starts with one token. The chosen key is removed so it cannot be
            // chosen again.
            for (int i = 0; i < tokenKindCount; i++)
            {
                var key = GetRandomAndRemove(keys, weights, random);
                items.Add(new PlayerItem() { Name = key, Quantity = 1 });
                amount--;
            }

            // Remaining tokens go to the first chosen kind by default.
            for (int i = 0; i < amount; i++)
            {
                var index = 0;
                if (items.Count > 1)
                {
                    var rndValue = random.NextDouble();
                    // With two or more kinds, each remaining token has a 10% chance to go to one
                    // of the other kinds instead. For example, amount 10 with 4 keys gives 2 kinds
                    // at 1 each, then about 90% of the other 8 go to the first kind.
                    if (rndValue >= 0.9f)
                    {
                        index = random.Next(1, items.Count);
                    }
                }
                items[index].Quantity++;
            }

            return items;
        }

        /// <summary>
        /// Draws a key with GeneralUtils.GetRandomByWeight, then removes it and the weight at the
        /// same index so the two lists stay aligned.
        /// </summary>
        private string GetRandomAndRemove(List<string> keys, List<int> weights, Random random)
        {
            var val = GeneralUtils.GetRandomByWeight(keys, weights, random);
            var indexOf = keys.IndexOf(val);
            keys.RemoveAt(indexOf);
            weights.RemoveAt(indexOf);

            return val;
        }

        /// <summary>
        /// Spends quantity of itemName and adds the same number of character tokens to characterId,
        /// with no level change. The quantity is truncated to an int, so 2.7 becomes 2.
        /// </summary>
        public void ApplyRaceTokenItem(StoreServiceDto storeServiceDto, string characterId, string itemName, decimal quantity)
        {
            var amount = (int)quantity;
            // Points the transaction at this character. With several calls on one DTO, the last
            // character wins.
            storeServiceDto.NftId = characterId;
            storeServiceDto.ToBurn.Items.Add(new GameItemsDto
            {
                amount = amount,
                item_name = itemName
            });

            storeServiceDto.CharacterDataChanges.Add(new ChangeCharacterDataDto
            {
                Id = characterId,
                LevelChange = 0,
                TokenChange = amount
            });
        }

        /// <summary>
        /// Burns the generic tokens and grants the same whole number of the race-specific token
        /// item named by toRewardItemId.
        /// </summary>
        private void ChangeRandomRaceTokenToRaceToken(StoreServiceDto storeServiceDto, string itemName, decimal quantity, string toRewardItemId)
        {
            var amount = (int)quantity;
            storeServiceDto.ToBurn.Items.Add(new GameItemsDto
            {
                amount = amount,
                item_name = itemName
            });

            storeServiceDto.ToReward.Items.Add(new GameItemsDto
            {
                amount = amount,
                item_name = toRewardItemId
            });
        }

        /// <summary>
        /// Spends amount of a race token on one character, adding the same number to its character
        /// tokens. Only the character's own race token or the universal token is accepted.
        /// </summary>
        public async Task<BaseResponse<InventoryChanges>> UseRaceTokenForCharacter(string accountId, string characterId, string itemId, int amount)
        {
            var allowedStatuses = new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Owner, EnumNftOwnershipStatus.Lender };
            var nftInfoResponse = await characterService.GetCharacter(accountId, characterId, allowedStatuses);
            if (nftInfoResponse.IsError())
            {
                return new BaseResponse<InventoryChanges>
                {
                    ErrorCode = nftInfoResponse.ErrorCode,
                    MessageParameters = nftInfoResponse.MessageParameters
                };
            }

            var characterInfo = await gameDataService.GetCharacterInfo(nftInfoResponse.Data);
            if (characterInfo == null)
            {
                logger.LogError("UseRaceTokenForCharacter character info for character " + characterId + " was null");
                return new BaseResponse<InventoryChanges>
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            // Rejects tokens from another race with the generic data error code.
            if (itemId != characterInfo.RaceTokenID && itemId != "RaceToken_Universal")
            {
                return new BaseResponse<InventoryChanges>
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            var itemResult = await gameInventoryService.GetUserItem(accountId, itemId);
            if(itemResult.IsError())
            {
                return new BaseResponse<InventoryChanges>
                {
                    ErrorCode = itemResult.ErrorCode,
                    MessageParameters = itemResult.MessageParameters
                };
            }

            // Fails early when the inventory holds fewer than amount of the item.
            if (itemResult.Data.Quantity < amount)
            {
                return new BaseResponse<InventoryChanges>
                {
                    ErrorCode = "SR_UserDontHaveItem",
                };
            }

            // Records the character and the item name with the transaction.
            var transactionParams = new AccountTransactionParams(characterId, itemResult.Data.Name);

            var storeServiceDto = new StoreServiceDto(accountId, characterId, "Use RaceToken: " + itemResult.Data.Name, EnumTransactionType.UseRaceToken, EnumPlatform.All, transactionParams);
            storeServiceDto.ToBurn.Items.Add(new GameItemsDto
            {
                amount = amount,
                item_name = itemId
            });

            storeServiceDto.CharacterDataChanges.Add(new ChangeCharacterDataDto
            {
                Id = characterId,
                TokenChange = amount,
                LevelChange = 0
            });

            var storeResult = await storeService.ManageUserResources(storeServiceDto);
            // Saves tracked changes only when the store call succeeded. The store result is
            // returned either way.
            if (!storeResult.IsError())
            {
                await dbContext.SaveChangesAsync();
            }

            return storeResult;
        }

        #endregion

        /// <summary>
        /// Spends one talent point in a category, either raising an existing talent or learning a
        /// random one. The price depends on how many times the category has been learned.
        /// </summary>
        public async Task<LearnNewTalentResponse> LearnNewTalent(string accountId, string characterId, int category)
        {
            var talentDatas = await gameDataService.GetCharacterTalents();
            var talentUpgrades = await gameDataService.GetCharacterTalentUpgrades();

            // Ensures the database record exists for owners and lenders. Its talent counters and
            // points drive the checks below.
            var characterInfoResponse = await characterService.CreateIfNotExists(accountId, characterId, new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Lender, EnumNftOwnershipStatus.Owner });
            if (characterInfoResponse.IsError())
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = characterInfoResponse.ErrorCode
                };
            }

            var nftInfoResponse = await characterService.GetCharacter(accountId, characterId, new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Lender, EnumNftOwnershipStatus.Owner });
            if (nftInfoResponse.IsError())
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = nftInfoResponse.ErrorCode
                };
            }

            // A lent-out character cannot learn talents, even though lenders pass the status
            // check.
            if (nftInfoResponse.Data.CurrentBorrowInfo != null)
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = "SR_CharacterTalent_BorrowedCharacter",
                };
            }

            _ = await gameDataService.GetCharacterInfos2();
            var characterInfo = await gameDataService.GetCharacterInfo(nftInfoResponse.Data);
            if (characterInfo == null)
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var levelStats = await gameDataService.GetCharacterLevelStats();
            // Looks up the level-stats row for this character type and its stored level. That row
            // gives the talent point limit.
            var stat = levelStats.FirstOrDefault(x => x.ID == characterInfo.ID && x.Level == characterInfoResponse.Data.Character.Level);
            if (stat == null)
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            // The character's spent talent points must stay below the value listed for its current
            // level in the level stats table.
            if (characterInfoResponse.Data.Character.TalentPoints >= stat.TalentPoints)
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = "SR_CharacterTalent_NotEnoughTalentPoint"
                };
            }

            // Price rows are keyed by the next learn count. With 2 learns in the category, the row
            // with LearnCount 3 is used.
            var talentLearnCount = characterInfoResponse.Data.Character.GetTalentLearnCount(category);
            var upgradeData = talentUpgrades.FirstOrDefault(x => x.LearnCount == talentLearnCount + 1);
            if (upgradeData == null)
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = "SR_DataOrServiceError"
                };
            }

            var constants = await gameDataService.GetConstants();
            // Both constants are read by indexer, so they must be present in the constants table.
            var maxTalentLevel = constants["character_talent_max_level"];
            var maxCategoryToLearnCount = constants["character_talent_max_category_to_learn"];
            // Rejects a new category once the character has reached the configured number of
            // categories.
            if (!characterInfoResponse.Data.Character.IsLearnEnabled(category, (int)maxCategoryToLearnCount))
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = "SR_CharacterTalent_MaxCategoryCountError",
                };
            }

            var talentDatasInCategory = talentDatas.Where(x => x.Category == category).ToList();
            var talentIds = talentDatasInCategory.Select(x => x.ID);

            CharacterTalent characterTalent = null;
            // Talents in this category that the character has and that are below the max level.
            var learnedTalents = await dbContext.CharacterTalents.Where(x =>
                x.CharacterId == characterInfoResponse.Data.CharacterId &&
                x.Level < maxTalentLevel &&
                talentIds.Contains(x.TalentId))
                .ToListAsync();

            // Talents in this category already at or above the max level. These are excluded from
            // selection.
            var cappedTalents = await dbContext.CharacterTalents.Where(x =>
                x.CharacterId == characterInfoResponse.Data.CharacterId &&
                x.Level >= maxTalentLevel &&
                talentIds.Contains(x.TalentId))
                .ToListAsync();

            string talentDataId = null;
            if (learnedTalents.Count > 0)
            {
                var random = new Random();
                var challengeRandomResult = random.NextDouble();
                var getLearnedTalentRandomResult = random.NextDouble();
                // Two independent draws give about an 18% chance (0.2 × 0.9) to raise an already
                // learned, uncapped talent. Otherwise a talent is drawn from the category.
                if (challengeRandomResult < 0.2 && getLearnedTalentRandomResult < 0.9)
                {
                    characterTalent = learnedTalents[random.Next(0, learnedTalents.Count)];
                    if (cappedTalents.Any(x => x.TalentId == characterTalent.TalentId))
                    {
                        characterTalent = null;
                    }
                }
            }

            talentDataId = characterTalent?.TalentId;
            // The draw pool is the category's talents minus the capped ones. It can include
            // talents already learned, which then gain a level.
            talentDatasInCategory = talentDatasInCategory.Where(x => !cappedTalents.Any(y => y.TalentId == x.ID)).ToList();
            if (characterTalent == null)
            {
                // Every talent in the category is at max level, so nothing can be learned.
                if (talentDatasInCategory.Count == 0)
                {
                    return new LearnNewTalentResponse
                    {
                        ErrorCode = "SR_CharacterTalent_NoMoreTalent",
                    };
                }

                var random = new Random();
                talentDataId = talentDatasInCategory[random.Next(0, talentDatasInCategory.Count)].ID;
            }

            // Records the character level, the category and the number of uncapped learned talents
            // with the transaction.
            var transactionParams = new AccountTransactionParams(characterId, $"{nftInfoResponse.Data.Level}", $"{category}", $"{learnedTalents.Count}");
            var storeServiceDto = new StoreServiceDto(accountId, characterId, "Learn new talent for " + characterId, EnumTransactionType.LearnNewTalent, EnumPlatform.All, transactionParams);
            // One charge from the NFT or free price pool of the selected upgrade row.
            storeServiceDto.PricePools.Add(new PricePool(upgradeData.GetPriceId(characterInfoResponse.Data.Character.IsNft), 1));
            var characterDataChange = new ChangeCharacterDataDto
            {
                Id = characterId,
                Talents = new List<VerkoSdk.ApiModels.Talent>
                {
                    new VerkoSdk.ApiModels.Talent
                    {
                        // Adds one level to the chosen talent. ResetTalent uses the same field
                        // with a negative value.
                        name = talentDataId,
                        value = 1
                    }
                }
            };
            // Raises the category's learn count by one, which moves the next learn to the next
            // price row.
            characterDataChange.AddTalentLearnCount(category, 1);
            storeServiceDto.CharacterDataChanges.Add(characterDataChange);

            var storeResult = await storeService.ManageUserResources(storeServiceDto);
            if (storeResult.IsError())
            {
                return new LearnNewTalentResponse
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            // Runs only after the store succeeded, then the talent row is read back to report its
            // new level.
            await dbContext.SaveChangesAsync();
            var newTalent = dbContext.CharacterTalents.Where(x =>
                x.CharacterId == characterInfoResponse.Data.CharacterId &&
                x.TalentId == talentDataId).FirstOrDefault()?.
                    CreateCloudData(characterInfoResponse.Data.Character.InternalId);

            var storeResultData = storeResult.Data;
            var missionScore = new MissionParameters();
            // Mission scores are sent separately after the store call. Their inventory changes are
            // merged into the returned changes.
            missionScore.AddScore("meta_character_talent_learn", 1);
            missionScore.AddScore("meta_character_talent_reach_level", newTalent.Level);
            storeResultData.Add(await missionService.AddMissionScore(accountId, missionScore));

            return new LearnNewTalentResponse
            {
                Character = (await characterService.GetCharacter(accountId, characterId, new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Lender, EnumNftOwnershipStatus.Owner })).Data,
                InventoryChanges = storeResultData,
                Talent = newTalent
            };
        }

        /// <summary>
        /// Returns the talents of one character for server-side use. The status set passed to
        /// GetCharacter is null rather than a list of statuses.
        /// </summary>
        public async Task<ServerGetCharacterTalentsResponse> ServerGetCharacterTalents(string accountId, string characterId)
        {
            var characterInfoResponse = await characterService.GetCharacter(accountId, characterId, null);
            if (characterInfoResponse.IsError())
            {
                return new ServerGetCharacterTalentsResponse
                {
                    ErrorCode = characterInfoResponse.ErrorCode,
                    MessageParameters = characterInfoResponse.MessageParameters
                };
            }

            var talents = await characterService.GetCharacterTalents(accountId, new List<NFTCharacterData> { characterInfoResponse.Data });
            return new ServerGetCharacterTalentsResponse
            {
                Talents = talents
            };
        }

        /// <summary>
        /// Removes every level of one talent. The price is the reset row's price pool, charged once
        /// per removed level.
        /// </summary>
        public async Task<ResetTalentResponse> ResetTalent(string accountId, string characterId, string talentId)
        {
            var talentDatas = await gameDataService.GetCharacterTalents();
            var talentUpgrades = await gameDataService.GetCharacterTalentUpgrades();

            var talentData = talentDatas.FirstOrDefault(x => x.ID == talentId);
            if (talentData == null)
            {
                return new ResetTalentResponse
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            // The upgrade row with LearnCount -1 holds the reset price.
            var upgradeData = talentUpgrades.FirstOrDefault(x => x.LearnCount == -1);
            if (upgradeData == null)
            {
                return new ResetTalentResponse
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            var accountCharacterData = await this.characterService.CreateIfNotExists(accountId, characterId, new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Lender, EnumNftOwnershipStatus.Owner });
            if (accountCharacterData.IsError())
            {
                return new ResetTalentResponse
                {
                    ErrorCode = accountCharacterData.ErrorCode,
                };
            }

            var nftInfoResponse = await characterService.GetCharacter(accountId, characterId, new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Lender, EnumNftOwnershipStatus.Owner });
            if (nftInfoResponse.IsError())
            {
                return new ResetTalentResponse
                {
                    ErrorCode = nftInfoResponse.ErrorCode,
                };
            }

            var characterTalent = await dbContext.CharacterTalents.FirstOrDefaultAsync(x => x.CharacterId == accountCharacterData.Data.CharacterId && x.TalentId == talentId);
            // A talent the character lacks, or has at level 0, cannot be reset.
            if (characterTalent == null || characterTalent.Level <= 0)
            {
                return new ResetTalentResponse
                {
                    ErrorCode = "SR_DataOrServiceError",
                };
            }

            var accountCharacter = accountCharacterData.Data;
            // Negative of the current level, so applying it brings the talent to 0. Level 3 gives
            // -3.
            int levelChange = -characterTalent.Level;
            var transactionParams = new AccountTransactionParams(characterId, $"{accountCharacter.Character.Level}", talentId, $"{accountCharacter.Character.TalentPoints}");
            var storeServiceDto = new StoreServiceDto(accountId, characterId, "Reset talent " + talentId + " for " + characterId, EnumTransactionType.ResetTalent, EnumPlatform.All, transactionParams);
            // The price pool is charged once per level. A level 3 talent charges it 3 times.
            storeServiceDto.PricePools.Add(new PricePool(upgradeData.GetPriceId(accountCharacter.Character.IsNft), characterTalent.Level));
            var characterDataChange = new ChangeCharacterDataDto
            {
                Id = characterId,
                Talents = new List<VerkoSdk.ApiModels.Talent>
                {
                    new VerkoSdk.ApiModels.Talent
                    {
                        name = talentId,
                        value = levelChange
                    }
                }
            };
            // Lowers the category's learn count by the removed levels, so later learns in that
            // category cost less again.
            characterDataChange.AddTalentLearnCount(talentData.Category, levelChange);
            storeServiceDto.CharacterDataChanges.Add(characterDataChange);
            storeServiceDto.MissionParameters.AddScore("meta_character_talent_reset", 1);
            var storeResult = await storeService.ManageUserResources(storeServiceDto);
            if (storeResult.IsError())
            {
                return new ResetTalentResponse
                {
                    ErrorCode = storeResult.ErrorCode,
                    MessageParameters = storeResult.MessageParameters
                };
            }

            // Saves and then reads back the character and the talent row to return their state
            // after the reset.
            await dbContext.SaveChangesAsync();
            return new ResetTalentResponse
            {
                Character = (await characterService.GetCharacter(accountId, characterId, new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Lender, EnumNftOwnershipStatus.Owner })).Data,
                InventoryChanges = storeResult.Data,
                Talent = dbContext.CharacterTalents.Where(x => x.CharacterId == accountCharacter.CharacterId && x.TalentId == talentId).FirstOrDefault()?.CreateCloudData(accountCharacter.Character.InternalId)
            };
        }

        /// <summary>
        /// Adds a trophy delta (positive or negative) to a character's arena trophies. Borrowers
        /// count here as well as owners and lenders.
        /// </summary>
        public async Task ApplyTrophies(string accountId, string characterId, int trophies)
        {
            var allowedStatuses = new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Owner, EnumNftOwnershipStatus.Borrower, EnumNftOwnershipStatus.Lender };
            var accountCharacter = await characterService.CreateIfNotExists(accountId, characterId, allowedStatuses);

            // Failures are only logged. The method returns without telling the caller.
            if (accountCharacter.IsError())
            {
                logger.LogError("ApplyTrophies - Character not found for arena trophies - accountId: " + accountId + " - characterId: " + characterId);
                return;
            }

            var ranks = await gameDataService.GetArenaNFTRanks();
            // The upper bound is the highest MaxTrophy across all arena ranks.
            var maxTrophies = ranks.Max(x => x.MaxTrophy);
            var character = accountCharacter.Data.Character;
            // Keeps the total in range. With max 100, 95 + 10 gives 100 and 5 - 10 gives 0.
            character.ArenaTrophies = Math.Clamp(character.ArenaTrophies + trophies, 0, maxTrophies);
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Sets the owner's ladder id to the rank whose trophy range contains the character's
        /// current trophies.
        /// </summary>
        public async Task UpdateLadderId(string accountId, string characterId)
        {
            var allowedStatuses = new HashSet<EnumNftOwnershipStatus> { EnumNftOwnershipStatus.Owner };
            var accountCharacter = await characterService.CreateIfNotExists(accountId, characterId, allowedStatuses);
            if (accountCharacter.IsError())
            {
                logger.LogError("UpdateLadderId - Character not found for update the ladderId - accountId: " + accountId + " - characterId: " + characterId);
                return;
            }

            var character = accountCharacter.Data.Character;
            var ranks = await gameDataService.GetArenaNFTRanks();
            // The first rank with MinTrophy ≤ trophies ≤ MaxTrophy is used.
            var curLadder = ranks.FirstOrDefault(x => x.MinTrophy <= character.ArenaTrophies && x.MaxTrophy >= character.ArenaTrophies);
            character.ArenaLadderId = curLadder.RankIndex;
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Batch job that recomputes ladder ids for NFT characters once per arena end.
        /// </summary>
        public async Task UpdateArenaLadderIds()
        {
            var utcNow = DateTime.UtcNow;
            var evt = await gameEventService.GetLastArenaID();
            if (evt == null)
            {
                return;
            }

            // The last arena event's end time, relative to now, marked as UTC for comparison with
            // stored timestamps.
            var endTime = DateTime.SpecifyKind(evt.GetEndTime(utcNow).Value, DateTimeKind.Utc);
            // Arenas ending before this fixed cutoff are not processed.
            if (endTime < new DateTime(2023, 9, 4))
            {
                return;
            }

            // Only NFT characters never updated, or last updated before this arena's end, are
            // loaded. A later run for the same arena finds none of them.
            var characters = await dbContext.Characters.Where(x => x.IsNft && (x.UtcLadderUpdated == null || x.UtcLadderUpdated < endTime)).ToListAsync();
            if (!characters.Any())
            {
                return;
            }

            var ranks = await gameDataService.GetArenaNFTRanks();
            foreach (var ch in characters)
            {
                var curLadder = ranks.FirstOrDefault(x => x.MinTrophy <= ch.ArenaTrophies && x.MaxTrophy >= ch.ArenaTrophies);
                // A character whose trophies match no rank keeps its ladder id.
                if (curLadder != null && curLadder.RankIndex != ch.ArenaLadderId)
                {
                    ch.ArenaLadderId = curLadder.RankIndex;
                }

                // Every loaded character is stamped, matched or not, so it is skipped until the
                // next arena ends.
                ch.UtcLadderUpdated = utcNow;
            }

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the names of EnumCharacterType values between optional bounds, comparing by the
        /// enum's numeric order.
        /// </summary>
        public string[] GetRarities(string minRarity, string maxRarity)
        {
            var new_rarities = new List<EnumCharacterType>(Enum.GetValues(typeof(EnumCharacterType)).Cast<EnumCharacterType>());
            // A null or unparsable bound is ignored and that side is left open. With both ignored,
            // every value is returned.
            if (minRarity != null && Enum.TryParse(minRarity, out EnumCharacterType minRarityValue))
            {
                new_rarities = new_rarities.Where(x => x >= minRarityValue).ToList();
            }

            if (maxRarity != null && Enum.TryParse(maxRarity, out EnumCharacterType maxRarityValue))
            {
                new_rarities = new_rarities.Where(x => x <= maxRarityValue).ToList();
            }

            return new_rarities.Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// Splits the inclusive level range into blocks of 4 levels, with a shorter last block. For
        /// min 1 and max 10 this gives 1-4, 5-8 and 9-10.
        /// </summary>
        public List<MinMaxLvlDto> GetMinMaxLevelsChunks(int minLvl, int maxLvl)
        {
            var lvlConstant = 4;
            // Pre-sizes the list to the block count: (10 - 1) / 4 + 1 = 3 for the example above.
            var minMaxLvls = new List<MinMaxLvlDto>((maxLvl - minLvl) / lvlConstant + 1);
            for (int currMinLvl = minLvl; currMinLvl <= maxLvl; currMinLvl += lvlConstant)
            {
                minMaxLvls.Add(new MinMaxLvlDto
                {
                    MinLvl = currMinLvl,
                    MaxLvl = maxLvl > currMinLvl + lvlConstant - 1 ? currMinLvl + lvlConstant - 1 : maxLvl,
                });
            }

            return minMaxLvls;
        }
    }
}
