/*
 * Row types for four weapon tables: per-type stat info, level progression, per-weapon data and
 * collections. Data links a weapon to its collection and star level, holds the price, reward pool
 * and item count used for fusing, a dismantle reward pool, and a decimal sacrifice XP multiplier.
 * Levels maps each level to its XP requirement, price ids and reward pool.
 */
using System;
using Newtonsoft.Json;

namespace Common.Dto.GameData;

public class Weapon
{
    public class Info : IGameData
    {
        public const string TableName = "Weapon.Info";

        public string WeaponType { get; set; }
        public string StatType { get; set; }
        /// <summary>
        /// StatValue is a string here but a nullable decimal in Weapon.Data.
        /// </summary>
        public string StatValue { get; set; }
        public int VisibleOnUI { get; set; }
    }
    
    public class Levels : IGameData
    {
        public const string TableName = "Weapon.Levels";

        public int Level { get; set; }
        public int XPNeeded { get; set; }
        public string FreeWeaponPriceID { get; set; }
        public string NFTWeaponPriceID { get; set; }
        public string RewardPoolID { get; set; }
    }

    public class Data: IGameData
    {
        public const string TableName = "Weapon.Data";

        public string WeaponType { get; set; }
        public string CollectionID { get; set; }
        public int StarLevel { get; set; }
        public bool IsNFT { get; set; }
        public decimal DamageIncrease { get; set; }
        public string StatType { get; set; }
        public decimal? StatValue { get; set; }
        public string FusePriceID { get; set; }
        public string FuseRewardPoolID { get; set; }
        /// <summary>
        /// Nullable, so a weapon row can omit the fuse item count.
        /// </summary>
        public int? FuseItemCount { get; set; }
        public string DismantleRewardPoolID { get; set; }
        public decimal SacrificeXPMultiplier { get; set; }
        public string NameID { get; set; }
        public string DescriptionID { get; set; }
        public string ID { get; set; }
        public string ImageName { get; set; }
        public string TokenID { get; set; }

        /// <summary>
        /// Marked [Obsolete], so any code that still uses NFTName gets an obsolete warning at build
        /// time.
        /// </summary>
        [Obsolete]
        public string NFTName { get; set; }
    }
    
    public class Collection : IGameData
    {
        public const string TableName = "Weapon.Collections";

        public string CollectionID { get; set; }
        public string NameID { get; set; }
    }
}
