/*
 * Lets an account read its weapons, fuse copies into a higher star level, dismantle or sacrifice
 * weapons, level a weapon up, forge new weapons in events, and build a weapon's stat list for
 * display. Each changing operation follows the same path. It loads the weapon rows from the
 * database context and checks ownership and status. It then fills a StoreServiceDto with price
 * pools, reward pools, weapons to burn and weapon data changes, and submits it through
 * ManageUserResources. A store error comes back to the caller as the response's error code. The
 * two static status lists are the shared rules that decide which weapons are listed and which may
 * be changed, and FuseWeapon alone also writes the main weapon row and saves it after the store
 * call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Dto;
using DynamicData = Common.Dto.DynamicData;
using Common.Dto.GameData;
using Common.Dto.Store;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace WelsaLor.Services
{
    public partial class WeaponService: IWeaponService
    {
        /// <summary>
        /// Statuses a weapon must have before it can be fused, dismantled, sacrificed or upgraded.
        /// Pending is left out, so a pending weapon still shows up in lists but every changing
        /// operation refuses it.
        /// </summary>
        public static readonly List<EnumNftWeaponStatus> weaponOkStatuses = new List<EnumNftWeaponStatus>() { EnumNftWeaponStatus.WorkableNft, EnumNftWeaponStatus.RegularWeapon };
        /// <summary>
        /// Statuses used as the filter by the read methods. This is weaponOkStatuses plus Pending,
        /// so weapons still being processed are returned to the client.
        /// </summary>
        public static readonly List<EnumNftWeaponStatus> weaponPlayableStatuses = new List<EnumNftWeaponStatus>() { EnumNftWeaponStatus.WorkableNft, EnumNftWeaponStatus.Pending, EnumNftWeaponStatus.RegularWeapon };

        private readonly IGameDataService gameDataService;
        private readonly ILogger<WeaponService> logger;
        /// <summary>
        /// Queried directly for weapons and accounts. FuseWeapon is the only method here that calls
        /// SaveChanges on it.
        /// </summary>
        private readonly Data.GameContext dbContext;
        private readonly StoreService storeService;
        private readonly GameInventoryService gameInventory;
        private readonly GameEventService gameEventService;
        private readonly MissionService missionService;

        public WeaponService(IGameDataService gameDataService,
            ILogger<WeaponService> logger,
            Data.GameContext dbContext,
            StoreService storeService,
            GameInventoryService gameInventory,
            GameEventService gameEventService,
            MissionService missionService)
        {
            this.gameDataService = gameDataService;
            this.logger = logger;
            this.dbContext = dbContext;
            this.storeService = storeService;
            this.gameInventory = gameInventory;
            this.gameEventService = gameEventService;
            this.missionService = missionService;
        }

        /// <summary>
        /// Power is linear in level and stars. Example: level 10 with multiplier 1.5 and 3 stars
        /// with multiplier 2 gives 15 + 6 = 21.
        /// </summary>
        public static decimal GetWeaponPower(int wpLevel, decimal wpLevelMultiplier, int wpStars, decimal wpStarMultiplier)
        {
            return wpLevel * wpLevelMultiplier + wpStars * wpStarMultiplier;
        }

        /// <summary>
        /// Returns every weapon of the account whose status is playable, mapped to cloud data. An
        /// account with none gives an empty list.
        /// </summary>
        public async Task<List<WeaponCloudData>> GetAllUserWeapons(string accountId)
        {
            return await dbContext.AccountWeapons
                .Where(x => x.AccountId == accountId && weaponPlayableStatuses.Contains(x.Status))
                .Select(x => x.ToWeaponCloudData())
                .ToListAsync();
        }

        /// <summary>
        /// Returns null when the id does not exist, belongs to another account or has a
        /// non-playable status, so a caller cannot tell these cases apart.
        /// </summary>
        public async Task<WeaponCloudData> GetUserWeapon(string accountId, long weaponId)
        {
            return await dbContext.AccountWeapons
                .Where(x => x.AccountId == accountId && x.Id == weaponId && weaponPlayableStatuses.Contains(x.Status))
                .Select(x => x.ToWeaponCloudData())
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Both lookups run before the error check, so the weapon rows are queried even when the
        /// inventory call fails. Data carries only the names of the inventory items fetched under
        /// "Weapons", and NewWeaponsData carries the full playable weapon rows.
        /// </summary>
        public async Task<GetWeaponsResponse> GetUserWeaponsByUserInternal(string accountId)
        {
            var userWeapons = await gameInventory.GetUserItems(accountId, "Weapons", true);
            var weapons = await GetAllUserWeapons(accountId);

            if (userWeapons.IsError())
            {
                return new GetWeaponsResponse { ErrorCode = userWeapons.ErrorCode, MessageParameters = userWeapons.MessageParameters };
            }

            return new GetWeaponsResponse { Data = userWeapons.Data.Select(x => x.Name), NewWeaponsData = weapons };
        }

        /// <summary>
        /// Merges a main weapon with copies of the same game data into the next star level. The
        /// store transaction charges the fuse price, grants the fuse reward pool, burns the
        /// secondary copies, resets the main weapon's wear and adds their XP. The main weapon row
        /// is then moved to the higher star data, given the highest level of the group and the
        /// summed XP, and saved.
        /// </summary>
        public async Task<FuseWeaponResponse> FuseWeapon(string accountId, FuseWeaponDto args)
        {
            try
            {
                // The weapon is looked up by id alone. Ownership is only checked after the count
                // check, so a request for another account's weapon with the wrong count gets the
                // count error first.
                var weapon = dbContext.AccountWeapons.Where(x => x.Id == args.MainWeapon).FirstOrDefault();
                if(weapon == null)
                {
                    return new FuseWeaponResponse() { ErrorCode = "SR_Weapons_WeaponNotFound" };
                }
                var weaponData = await gameDataService.GetWeaponData(weapon.GameDataId);
                // Fails when the account row is missing or when no weapon data exists one star
                // above the current one, which means the weapon is already at its highest rarity.
                var canUserFuseWeapon = await CheckUserCanFuseWeapon(accountId, weaponData);
                if (canUserFuseWeapon.IsError())
                {
                    return new FuseWeaponResponse { ErrorCode = canUserFuseWeapon.ErrorCode, MessageParameters = canUserFuseWeapon.MessageParameters };
                }

                if (!canUserFuseWeapon.Data)
                {
                    return new FuseWeaponResponse { ErrorCode = "SR_Weapons_UserCannotFuseWeapons" };
                }
                // Ids that match no row are dropped without an error. A repeated id matches only
                // one row, so both cases lower the count and fail the check below.
                var secondaryWeapons = dbContext.AccountWeapons.Where(x => args.SecondaryWeaponsToFuse.Contains(x.Id)).ToList();
                int WeaponCount = secondaryWeapons.Count;
                // Counts the main weapon in FuseItemCount. For example, a FuseItemCount of 3
                // expects 2 secondaries. If FuseItemCount is null, comparing the int against null
                // is always unequal, so the fusion is refused.
                int? expextedWeaponCount = weaponData.FuseItemCount - 1;
                if (WeaponCount != expextedWeaponCount)
                {
                    return new FuseWeaponResponse
                    {
                        ErrorCode = "SR_Weapons_DifferentWeaponsAmountForFusion",
                        MessageParameters = new string[] { (secondaryWeapons.Count + 1).ToString(), weaponData.FuseItemCount.ToString() }
                    };
                }

                if (weapon.AccountId != accountId || secondaryWeapons.Any(x => x.AccountId != accountId))
                {
                    return new FuseWeaponResponse { ErrorCode = "SR_Weapons_UserDoesntHaveWeapon" };
                }

                // Every secondary must share the main weapon's game data, meaning the same type,
                // collection and star level, and none may be the main weapon itself.
                if (secondaryWeapons.Any(x => x.GameDataId != weapon.GameDataId || x.Id == weapon.Id))
                {
                    return new FuseWeaponResponse { ErrorCode = "SR_Weapons_WrongWeaponsForFusion" };
                }

                if(weaponData.IsNFT && weapon.Status != EnumNftWeaponStatus.WorkableNft)
                {
                    return new FuseWeaponResponse { ErrorCode = "SR_Weapons_WeaponIsntYetProcessed", MessageParameters = new string[] { weapon.Status.ToString() } };
                }

                // A secondary with a TokenId is treated as an NFT and must be fully processed,
                // whatever its game data says.
                if(secondaryWeapons.Any(x => x.TokenId != null && x.Status != EnumNftWeaponStatus.WorkableNft))
                {
                    return new FuseWeaponResponse { ErrorCode = "SR_Weapons_WeaponIsntYetProcessed" };
                }

                // Requires all weapons to share the main weapon's status, and that status to be an
                // OK one. Together with the checks above, an NFT group must be all WorkableNft and
                // a regular group must be all RegularWeapon.
                if(secondaryWeapons.Any(x=>x.Status != weapon.Status) || !weaponOkStatuses.Contains(weapon.Status))
                {
                    return new FuseWeaponResponse { ErrorCode = "SR_Weapons_DifferentStatusOfWeapons" };
                }


                // The fused weapon keeps the highest level in the group. Example: a main at level
                // 5 with secondaries at levels 4 and 7 ends at level 7.
                int maxLevel = secondaryWeapons.Select(x => x.Level).Max();
                if(weapon.Level > maxLevel)
                {
                    maxLevel = weapon.Level;
                }
                // The XP of all weapons in the group is summed, main included. Example: 100 + 40 +
                // 60 gives 200.
                int sumXP = secondaryWeapons.Select(x => x.XP).Sum() + weapon.XP;

                // This is the same lookup CheckUserCanFuseWeapon already made, so it returns the
                // next star's data that the check found.
                var fusedWeaponData = await gameDataService.GetWeaponData(weaponData.WeaponType, weaponData.CollectionID, weaponData.StarLevel + 1);
                // The level recorded here is the main weapon's level before it is raised to
                // maxLevel. The star count is the new one.
                var txParams = new AccountTransactionParams(fusedWeaponData.WeaponType,
                    $"{weapon.Level}",
                    $"{fusedWeaponData.StarLevel}"
                    );
                var txData = new StoreServiceDto(accountId, weapon.GetWeaponNftId(), $"Upgrading {fusedWeaponData.WeaponType} to {fusedWeaponData.StarLevel} stars", EnumTransactionType.WeaponRarityUpgrade, EnumPlatform.All, txParams, false);
                txData.PricePools.Add(new StoreServiceDto.PricePool(weaponData.FusePriceID, 1));
                txData.RewardPools.Add(new StoreServiceDto.RewardPool(weaponData.FuseRewardPoolID, 1));
                txData.ToBurn.Weapons.AddRange(secondaryWeapons.Select(x => GameWeaponDto.GetGameWeaponDto(x)));
                // Negating the current wear brings wear to zero, and only the secondaries' XP is
                // sent as the XP change.
                txData.WeaponDataChanges.Add(new ChangeWeaponDataDto()
                {
                    Id = weapon.Id,
                    WearChange = -weapon.Wear,
                    XPChange = secondaryWeapons.Sum(x => x.XP)
                });
                txData.MissionParameters.AddScore("meta_weapon_fuse", 1);
                var missionParams = txData.MissionParameters;
                // The mission key is chosen from the current star level, and the key names the
                // target, which is one star higher. A star level outside 1–5 throws before the
                // store call, so nothing is charged, and the catch below returns a service error.
                switch (weaponData.StarLevel)
                {
                    case 1:
                        missionParams.AddScore("meta_weapon_fuse_to_2stars", 1);
                        break;
                    case 2:
                        missionParams.AddScore("meta_weapon_fuse_to_3stars", 1);
                        break;
                    case 3:
                        missionParams.AddScore("meta_weapon_fuse_to_4stars", 1);
                        break;
                    case 4:
                        missionParams.AddScore("meta_weapon_fuse_to_5stars", 1);
                        break;
                    case 5:
                        missionParams.AddScore("meta_weapon_fuse_to_6stars", 1);
                        break;
                    default:
                        throw new Exception($"tried to upgrade from level {weaponData.StarLevel}, weapon - {weapon.Id}, account - {accountId}");
                }
                // If this call fails, the method returns before the weapon row is changed, so no
                // local edit is saved.
                var transactionResult = await storeService.ManageUserResources(txData);

                if (transactionResult.IsError())
                {
                    return new FuseWeaponResponse { ErrorCode = transactionResult.ErrorCode, MessageParameters = transactionResult.MessageParameters };
                }
                // Written only after the store transaction succeeded. RemovedWeapons echoes the
                // requested ids rather than the rows that were found.
                weapon.GameDataId = fusedWeaponData.ID;
                weapon.Level = maxLevel;
                weapon.XP = sumXP;
                dbContext.SaveChanges();
                return new FuseWeaponResponse
                {
                    RemovedWeapons = args.SecondaryWeaponsToFuse,
                    WeaponData = weapon.ToWeaponCloudData(),
                    InventoryChanges = transactionResult.Data
                };

               

            }
            catch (Exception e)
            {
                // Every exception, including the star-level throw above, becomes
                // SR_DataOrServiceError with the exception message as its parameter.
                logger.LogError("FuseWeapon exception: " + e.ToString());
                return new FuseWeaponResponse { ErrorCode = "SR_DataOrServiceError", MessageParameters = new string[] { e.Message } };
            }

        }


        /// <summary>
        /// Returns an error when the account row is missing or the next star's data is not found,
        /// and Data = true otherwise.
        /// </summary>
        async Task<BaseResponse<bool>> CheckUserCanFuseWeapon(string accountId, Common.Dto.GameData.Weapon.Data weaponData)
        {
            var account = await dbContext.PlayerAccounts.Where(x => x.AccountId == accountId).FirstOrDefaultAsync();
            if(account == null)
            {
                return new BaseResponse<bool> { ErrorCode = "SR_AccountNotFound" };
            }
            var nextRarity = await gameDataService.GetWeaponData(weaponData.WeaponType, weaponData.CollectionID, weaponData.StarLevel + 1);
            if (nextRarity == null)
            {
                return new BaseResponse<bool> { ErrorCode = "SR_Weapons_HighestPossibleRarityIsAlreadyApplied" };
            }
            return new BaseResponse<bool> { Data = true };
        }

        /// <summary>
        /// Burns one weapon in exchange for its dismantle reward pool. No price pool is added and
        /// no transaction parameters are passed.
        /// </summary>
        public async Task<DismantleWeaponResponse> DismantleWeapon(string accountId, DismantleWeaponDto args)
        {
            try
            {
                var weapon = dbContext.AccountWeapons.Where(x => x.Id == args.WeaponId).FirstOrDefault();
                if(weapon == null)
                {
                    return new DismantleWeaponResponse { ErrorCode = "SR_Weapons_WeaponNotFound" };
                }
                var account = dbContext.PlayerAccounts.Where(x => x.AccountId == accountId).FirstOrDefault();
                if(account == null)
                {
                    return new DismantleWeaponResponse { ErrorCode = "SR_AccountNotFound" };
                }
                if (weapon.AccountId != accountId)
                {
                    return new DismantleWeaponResponse { ErrorCode = "SR_Weapons_UserDoesntHaveWeapon" };
                }
                if (!weaponOkStatuses.Contains(weapon.Status))
                {
                    return new DismantleWeaponResponse { ErrorCode = "SR_Weapons_DifferentStatusOfWeapons" };
                }

                // The account must keep at least one other RegularWeapon. An account whose only
                // regular weapon is this one, or that owns only NFTs besides it, is refused.
                var anyRegularWeapon = await dbContext.AccountWeapons.Where(x => x.AccountId == accountId && x.Id != args.WeaponId && x.Status == EnumNftWeaponStatus.RegularWeapon).AnyAsync();
                if (!anyRegularWeapon)
                {
                    return new DismantleWeaponResponse { ErrorCode = "SR_Weapons_CannotDismantleLastDefaultWeapon" };
                }

                var weaponData = await gameDataService.GetWeaponData(weapon.GameDataId);

                var txData = new StoreServiceDto(accountId, weapon.GetWeaponNftId(), "Dismantling weapon", EnumTransactionType.WeaponRarityDismantle, EnumPlatform.All, null, false);
                txData.RewardPools.Add(new StoreServiceDto.RewardPool(weaponData.DismantleRewardPoolID, 1));
                txData.ToBurn.Weapons.Add(GameWeaponDto.GetGameWeaponDto(weapon));

                // On failure the log records that the rewards were not granted, and the store's
                // own error is passed back to the caller.
                var transactionResult = await storeService.ManageUserResources(txData);
                if (transactionResult.IsError())
                {
                    logger.LogError($"DismantleWeapon user {accountId} didn't receive rewards for dismantling weapon {weaponData.WeaponType}, id - {weapon.Id}");
                    return new DismantleWeaponResponse { ErrorCode = transactionResult.ErrorCode, MessageParameters = transactionResult.MessageParameters };
                }
                return new DismantleWeaponResponse { WeaponId = args.WeaponId, InventoryChanges = transactionResult.Data };
            }
            catch (Exception e)
            {
                logger.LogError($"DismantleWeapon exception: {e}");
                return new DismantleWeaponResponse { ErrorCode = "SR_DataOrServiceError", MessageParameters = new string[] { e.Message } };
            }
        }

        /// <summary>
        /// Burns secondary weapons to add XP to a main weapon and charges a price that grows with
        /// the XP gained. There is no try/catch here, so exceptions from the lookups and the store
        /// call reach the caller.
        /// </summary>
        public async Task<SacrificeWeaponResponse> SacrificeWeapon(string accountId, SacrificeWeaponDto dto)
        {
            var weapon = dbContext.AccountWeapons.Where(x => x.Id == dto.MainWeapon).FirstOrDefault();
            if(weapon == null)
            {
                return new SacrificeWeaponResponse { ErrorCode = "SR_Weapons_WeaponNotFound" };

            }
            var weaponData = await gameDataService.GetWeaponData(weapon.GameDataId);

            // As in FuseWeapon, unknown ids are dropped without an error. There is no check on the
            // count or the game data of the secondaries, so any owned weapons in an OK status can
            // be sacrificed.
            var secondaryWeapons = dbContext.AccountWeapons.Where(x => dto.SecondaryWeaponsToSacrifice.Contains(x.Id)).ToList();
            if (weapon.AccountId != accountId || secondaryWeapons.Any(x => x.AccountId != accountId))
            {
                return new SacrificeWeaponResponse { ErrorCode = "SR_Weapons_UserDoesntHaveWeapon" };
            }

            // Only the secondaries' statuses are checked here. The main weapon's status is checked
            // only by the NFT test further down.
            if (secondaryWeapons.Any(x => x.Id == weapon.Id || !weaponOkStatuses.Contains(x.Status)))
            {
                return new SacrificeWeaponResponse { ErrorCode = "SR_Weapons_DifferentStatusOfWeapons" };
            }

            // Only the sacrificed ids are left out, so a RegularWeapon main weapon can itself be
            // the regular weapon that remains.
            var anyRegularWeapon = await dbContext.AccountWeapons.Where(x => x.AccountId == accountId && !dto.SecondaryWeaponsToSacrifice.Contains(x.Id) && x.Status == EnumNftWeaponStatus.RegularWeapon).AnyAsync();
            if (!anyRegularWeapon)
            {
                return new SacrificeWeaponResponse { ErrorCode = "SR_Weapons_CannotDismantleLastDefaultWeapon" };
            }

            if (weaponData.IsNFT && weapon.Status != EnumNftWeaponStatus.WorkableNft)
            {
                return new SacrificeWeaponResponse { ErrorCode = "SR_Weapons_WeaponIsntYetProcessed", MessageParameters = new string[] { weapon.Status.ToString() } };
            }

            //calculating xp
            var constants = await gameDataService.GetConstants();

            decimal baseXP = constants["weapon_sacrifice_base_xp"];
            int addXP = 0;
            // Each secondary gives (baseXP + its XP) × its SacrificeXPMultiplier, cut down to an
            // int per weapon. Example: base 100, weapon XP 50 and multiplier 1.5 give 225.
            foreach (var w in secondaryWeapons)
            {
                var wData = await gameDataService.GetWeaponData(w.GameDataId);
                addXP += (int)((baseXP + w.XP) * wData.SacrificeXPMultiplier);
            }

            var txParams = new AccountTransactionParams(weapon.Id.ToString(),
                    $"{weapon.Level}",
                    string.Join(',' ,secondaryWeapons.Select(x=>x.Id))
                );

            var txData = new StoreServiceDto(accountId, null, "Sacrifice weapon", EnumTransactionType.SacrificeWeapon, EnumPlatform.All, txParams, false);
            // The quantity is the XP gained, so the cost scales per XP point. An empty list of
            // secondaries gives 0 XP and a quantity of 0.
            txData.PricePools.Add(new StoreServiceDto.PricePool("weapon_sacrifice_cost_per_xp_gained", addXP));
            // The XP is added through the store transaction, not by changing the weapon row here.
            txData.WeaponDataChanges.Add(new ChangeWeaponDataDto()
            {
                Id = dto.MainWeapon,
                XPChange = addXP
            });
            txData.ToBurn.Weapons.AddRange(secondaryWeapons.Select(x => GameWeaponDto.GetGameWeaponDto(x)));


            var transactionResult = await storeService.ManageUserResources(txData);
            if (transactionResult.IsError())
            {
                logger.LogWarning($"SacrificeWeapon error for {accountId}. Internal message: {transactionResult.ErrorCode}, {transactionResult.MessageParameters}");
                return new SacrificeWeaponResponse { ErrorCode = transactionResult.ErrorCode, MessageParameters = transactionResult.MessageParameters };
            }
            return new SacrificeWeaponResponse { InventoryChanges = transactionResult.Data };
        }


        /// <summary>
        /// Raises a weapon by one level when its XP reaches the next level's threshold. The store
        /// charges the next level's price and grants the current level's reward pool.
        /// </summary>
        public async Task<UpgradeWeaponResponse> UpgradeWeapon(string accountId, UpgradeWeaponDto args)
        {
            try
            {
                var weapon = dbContext.AccountWeapons.Where(x => x.Id == args.WeaponId).FirstOrDefault();
                if(weapon == null)
                {
                    return new UpgradeWeaponResponse { ErrorCode = "SR_Weapons_WeaponNotFound" };

                }
                if (weapon.AccountId != accountId)
                {
                    return new UpgradeWeaponResponse { ErrorCode = "SR_Weapons_UserDoesntHaveWeapon" };
                }
                var weaponLevels = await gameDataService.GetWeaponLevels();
                // First throws when the table has no entry for the weapon's level. The catch turns
                // this into a service error.
                var curLevelInfo = weaponLevels.Where(x => x.Level == weapon.Level).First();
                // The next level is the entry with the smallest XPNeeded above the current
                // level's. When no entry is higher, MinBy returns null and the weapon counts as
                // already at the highest level.
                var newLevelInfo = weaponLevels.Where(x => x.XPNeeded > curLevelInfo.XPNeeded).MinBy(x => x.XPNeeded);
                if(newLevelInfo == null)
                {
                    return new UpgradeWeaponResponse { ErrorCode = "SR_Weapons_MaxLevelAlreadyApplied" };
                }
                // XP works as a cumulative threshold and is not spent. No XP change is sent.
                // Example: a weapon with 500 XP facing a next level that needs 600 is refused.
                if(newLevelInfo.XPNeeded > weapon.XP)
                {
                    return new UpgradeWeaponResponse { ErrorCode = "SR_Weapons_WeaponNotEnoughXP" };
                }
                var weaponData = await gameDataService.GetWeaponData(weapon.GameDataId);
                if(!weaponOkStatuses.Contains(weapon.Status))
                {
                    return new UpgradeWeaponResponse { ErrorCode = "SR_Weapons_DifferentStatusOfWeapons" };
                }
                if (weaponData.IsNFT && weapon.Status != EnumNftWeaponStatus.WorkableNft)
                {
                    return new UpgradeWeaponResponse { ErrorCode = "SR_Weapons_WeaponIsntYetProcessed", MessageParameters = new string[] { weapon.Status.ToString() } };
                }

                var txParams = new AccountTransactionParams(weaponData.WeaponType,
                    $"{newLevelInfo.Level}",
                    $"{weaponData.StarLevel}",
                    weapon.GetWeaponNftId()
                    );
                var storeServiceDto = new StoreServiceDto(accountId, weapon.GetWeaponNftId(), $"Upgrading Weapon to level {newLevelInfo.Level}", EnumTransactionType.WeaponUpgrade, EnumPlatform.All, txParams, false);
                // NFT weapons and regular weapons pay from different price ids set for the new
                // level.
                storeServiceDto.PricePools.Add(new StoreServiceDto.PricePool(weaponData.IsNFT ? newLevelInfo.NFTWeaponPriceID : newLevelInfo.FreeWeaponPriceID, 1));
                // The reward pool comes from the current level's entry, not from the level being
                // reached.
                storeServiceDto.RewardPools.Add(new StoreServiceDto.RewardPool(curLevelInfo.RewardPoolID, 1));
                // The level is changed through the store's weapon data change, as the difference
                // between the new level and the current one. This is always a single step up the
                // table.
                storeServiceDto.WeaponDataChanges.Add(new ChangeWeaponDataDto()
                {
                    Id = weapon.Id,
                    LevelChange = newLevelInfo.Level - weapon.Level
                });
                storeServiceDto.MissionParameters.WeaponType = weaponData.WeaponType;
                storeServiceDto.MissionParameters.WeaponCollectionID = weaponData.CollectionID;
                // A missing weapon class is only logged, and the upgrade continues without
                // WeaponClass in the mission parameters.
                var stats = await gameDataService.GetWeaponInfo(weaponData.WeaponType, "weapon_class");
                if(stats == null)
                {
                    logger.LogError("WeaponService - UpgradeWeapon - GameData error - Weapon class setup not found - weaponType: " + weaponData.WeaponType);
                }
                else
                {
                    storeServiceDto.MissionParameters.WeaponClass = stats.StatValue;
                }
                storeServiceDto.MissionParameters.AddScore("meta_weapon_upgrade_count", 1);
                // The score is the new level, not 1. Example: upgrading to level 8 adds 8.
                storeServiceDto.MissionParameters.AddScore("meta_weapon_upgrade_to_level", newLevelInfo.Level);

                var transactionResult = await storeService.ManageUserResources(storeServiceDto);
                if (transactionResult.IsError())
                {
                    logger.LogWarning("UpgradeWeapon " + transactionResult.GetErrorMessage());

                    return new UpgradeWeaponResponse { ErrorCode = transactionResult.ErrorCode, MessageParameters = transactionResult.MessageParameters };
                }
                return new UpgradeWeaponResponse
                {
                    WeaponData = weapon.ToWeaponCloudData(), 
                    InventoryChanges = transactionResult.Data
                };
            }
            catch (Exception e)
            {
                logger.LogError($"UpgradeWeapon exception: {e}");
                return new UpgradeWeaponResponse { ErrorCode = "SR_DataOrServiceError", MessageParameters = new string[] { e.Message } };
            }

        }




        /// <summary>
        /// Forges weapons in a forge event. The event's setups give the reward pool, the accepted
        /// price ids and the x10 price ids. Only one forge a day may be paid with a video price.
        /// </summary>
        public async Task<ForgeWeaponResponse> ForgeWeapon(string accountId, ForgeWeaponDto args)
        {
            try
            {
                var eventData = await gameEventService.GetWeaponForgeEvent(args.EventId);
                if (eventData == null)
                {
                    return new ForgeWeaponResponse { ErrorCode = "SR_Weapons_ForgeEventNotFound" };
                }

                var eventSetup = await gameDataService.GetEventSetups(eventData.EventID);
                var serverTime = DateTime.UtcNow;

                // The reward pool comes from the event's setup entries. A missing entry is
                // reported as a service error.
                var rewardPoolIDSetup = eventSetup.Data.FirstOrDefault(x => x.StatType == "event_forge_rewardPoolID");
                if (rewardPoolIDSetup == null)
                {
                    return new ForgeWeaponResponse { ErrorCode = "SR_DataOrServiceError" };
                }

                // Only a price that the event's setups name may pay for this forge.
                var forgePriceTypes = new[] { EconomyConstants.event_forge_dailyFreePriceID, EconomyConstants.event_forge_priceID_1, EconomyConstants.event_forge_priceID_2,
                    EconomyConstants.event_forge_priceID_x10, EconomyConstants.event_forge_priceID_x10_2 };
                if (!eventSetup.Data.Any(x => forgePriceTypes.Contains(x.StatType) && x.StatValue == args.PriceId))
                {
                    return new ForgeWeaponResponse { ErrorCode = "SR_DataOrServiceError" };
                }

                // Example: a price id matching event_forge_priceID_x10 sets iterations to 10, and
                // the store then rolls the reward pool 10 times for one price.
                int iterations = 1;

                var tenItemsSetup = eventSetup.Data.FirstOrDefault(x => x.StatType == "event_forge_priceID_x10");
                // If either x10 price id matches, the reward pool is rolled 10 times while the
                // price is charged once. The event's other price ids give a single roll.
                if(tenItemsSetup != null && args.PriceId == tenItemsSetup.StatValue)
                {
                    iterations = 10;
                }

                var tenItems2Setup = eventSetup.Data.FirstOrDefault(x => x.StatType == "event_forge_priceID_x10_2");
                if (tenItems2Setup != null && args.PriceId == tenItems2Setup.StatValue)
                {
                    iterations = 10;
                }

                var gameItems = await gameDataService.GetGameItems();
                // These are the items the chosen price consumes. They are used only to find out
                // whether the price is a video.
                var itemsChange = await storeService.GetItemsToBurn(EnumPlatform.All, args.PriceId);

                #region check if video price

                bool hasVideoPrice = false;

                // A price counts as video if any of its items has the game item category "Video".
                // Items with no matching game item are ignored.
                foreach (var itemToBurn in itemsChange)
                {
                    var gameitem = gameItems.FirstOrDefault(x => x.ItemID == itemToBurn.item_name);
                    if (gameitem?.Category == "Video")
                    {
                        hasVideoPrice = true;
                    }
                }

                if (hasVideoPrice)
                {
                    // Compares calendar dates in UTC. Example: a last forge at 23:00 yesterday UTC
                    // allows a video forge today, while a forge earlier today blocks it.
                    var weaponForgeData = gameEventService.GetWeaponForge(accountId, eventData.EventID);
                    if (weaponForgeData.LastForgeDate.Date >= serverTime.Date)
                    {
                        return new ForgeWeaponResponse { ErrorCode = "SR_WeaponForge_OnlyOneVideoPerDay" };
                    }
                }

                #endregion

                var txParams = new AccountTransactionParams(args.EventId);

                var storeServiceDto = new StoreServiceDto(accountId, null, "Forging Weapon", EnumTransactionType.WeaponForge, EnumPlatform.All, txParams, false);
                storeServiceDto.PricePools.Add(new StoreServiceDto.PricePool(args.PriceId, 1));
                storeServiceDto.RewardPools.Add(new StoreServiceDto.RewardPool(rewardPoolIDSetup.StatValue, iterations));
                storeServiceDto.MissionParameters.AddScore("meta_weapon_forge", 1);

                var storeResult = await storeService.ManageUserResources(storeServiceDto);

                if (storeResult.IsError())
                {
                    logger.LogWarning("ForgeWeapon " + storeResult.GetErrorMessage());

                    return new ForgeWeaponResponse { ErrorCode = storeResult.ErrorCode, MessageParameters = storeResult.MessageParameters };
                }

                // Runs only after the store transaction succeeded, and passes whether a video
                // price was used, so a failed purchase leaves the forge record as it was.
                var weaponForgeUpdateResult = await gameEventService.SetWeaponForge(accountId, eventData.EventID, hasVideoPrice);

                return new ForgeWeaponResponse { InventoryChanges = storeResult.Data, WeaponForgeCloudData = weaponForgeUpdateResult.CreateCloudData()  };
            }
            catch (Exception e)
            {
                logger.LogError($"ForgeWeapon exception: {e}");
                return new ForgeWeaponResponse { ErrorCode = "SR_DataOrServiceError", MessageParameters = new string[] { e.Message } };
            }
        }

        /// <summary>
        /// Builds the display stats for one weapon. It starts from the UI-visible stats of its
        /// type, scales damage by level and applies the bonuses of every star level up to the
        /// weapon's own. Stats are keyed by stat type, so a repeated stat type keeps the last
        /// value.
        /// </summary>
        public async Task<List<DynamicData.DynamicDataWeaponStatsResponse>> GetWeaponStatList(AccountWeapon weapon, Common.Dto.GameData.Weapon.Data weaponData, Dictionary<string, StatGameData> gameStats, Dictionary<string, string> localizations, Dictionary<(string,string), List<Common.Dto.GameData.Weapon.Data>> weaponDatas)
        {
            var ret = new Dictionary<string, DynamicData.DynamicDataWeaponStatsResponse>();

            // Only stats with VisibleOnUI equal to 1 are shown. Their values are typed by
            // GetParsedValue, which decides how star bonuses are applied below.
            var weaponInfo = (await gameDataService.GetWeaponInfo(weaponData.WeaponType)).Where(x => x.VisibleOnUI == 1);
            if (weaponInfo != null)
            {
                foreach (var winfo in weaponInfo)
                {
                    // Both dictionary lookups throw when the key is missing. An empty localized
                    // name falls back to the stat type.
                    string nameText = localizations[gameStats[winfo.StatType].NameID];

                    if (string.IsNullOrEmpty(nameText))
                        nameText = winfo.StatType;

                    ret[winfo.StatType] = new DynamicData.DynamicDataWeaponStatsResponse(nameText, GetParsedValue(winfo.StatValue));
                }
            }

            // Damage is always in the result. When the weapon type has no visible damage stat, it
            // starts at 0 under its localized name.
            if (!ret.TryGetValue("weapon_damage", out DynamicData.DynamicDataWeaponStatsResponse CurrentLevelBaseDamage))
                CurrentLevelBaseDamage = new DynamicData.DynamicDataWeaponStatsResponse(localizations[gameStats["weapon_damage"].NameID], 0);

            // Each level after the first adds DamageIncrease. Example: base 20 at level 5 with an
            // increase of 2.5 gives 20 + 4 × 2.5 = 30. The base is cut to an int first, and the
            // result is a decimal, so damage takes the decimal branch below.
            CurrentLevelBaseDamage.Value = (int)Convert.ToDecimal(CurrentLevelBaseDamage.Value) + (decimal)(weapon.Level - 1) * weaponData.DamageIncrease;
            ret["weapon_damage"] = CurrentLevelBaseDamage;

            // star improvements
            var starLevelDatas = (weaponDatas[(weaponData.WeaponType, weaponData.CollectionID)] ?? new List<Common.Dto.GameData.Weapon.Data>())
                .Where(x => x.StarLevel <= weaponData.StarLevel);

            foreach (var starData in starLevelDatas)
            {
                // Star entries with no value, or for a stat that is not shown, are skipped. A
                // bonus can only change a stat that is already visible.
                if (starData.StatValue == null || !ret.TryGetValue(starData.StatType, out var value))
                    continue;

                // Only int and decimal values take a bonus. Bool and string stats keep their
                // parsed value.
                switch (Type.GetTypeCode(value.Value.GetType()))
                {
                    case TypeCode.Int32:
                        ret[starData.StatType].Value = Add((int)value.Value, starData.StatValue.Value, gameStats[starData.StatType].StackingType.ToString());
                        break;
                    case TypeCode.Decimal:
                        ret[starData.StatType].Value = Add((decimal)value.Value, starData.StatValue.Value, gameStats[starData.StatType].StackingType.ToString());
                        break;
                }
            }

            return ret.Values.ToList();
        }

        /// <summary>
        /// Combines a stat with a star-level bonus by the stacking type that the Stats table gives
        /// the stat. The bonus is a change, so 0 leaves the stat as it is under either type:
        /// "Multiplicative" raises the value by that fraction (100 with 0.1 gives 110), any other
        /// type adds it (100 with 5 gives 105). An int stat stays an int, dropping the fraction.
        /// </summary>
        private static int Add(int current, decimal delta, string stackingType) => (int)Add((decimal)current, delta, stackingType);

        /// <summary>
        /// This decimal form does the work for both overloads.
        /// </summary>
        private static decimal Add(decimal current, decimal delta, string stackingType) =>
            string.Equals(stackingType, "Multiplicative", StringComparison.OrdinalIgnoreCase) ? current * (1 + delta) : current + delta;


        /// <summary>
        /// Tries bool first, then int, then decimal, and otherwise returns the text unchanged.
        /// Examples: "true" gives a bool, "12" gives the int 12, "1.5" gives a decimal and "abc"
        /// stays a string. NumberStyles.Any with invariant culture accepts thousands separators, so
        /// "1,000" gives the int 1000.
        /// </summary>
        public object GetParsedValue(string value)
        {
            if (bool.TryParse(value, out bool d))
            {
                return d;
            }

            if (int.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out int i))
            {
                return i;
            }

            if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal val))
            {
                return val;
            }

            return value;
        }

    }
}
