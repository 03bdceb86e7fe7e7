/*
 * Character game-data row shapes grouped under Characters, each naming its table in a TableName
 * constant. They cover base info, per-level info and stats, skills and skill levels, talents and
 * talent costs, masteries, breeding outcomes and skins. Only two members hold logic:
 * LevelsStat.GetCharacterLevelsId turns a rarity name into a fixed ID string, and
 * TalentUpgrade.GetPriceId chooses between a free and an NFT price ID. Rows point to other rows
 * only through string IDs such as TalentID, SkillID, RewardPoolID and PricePoolID.
 */
using System;
using VerkoSdk;

namespace Common.Dto.GameData;

public class Characters
{
    public class Infos2 : IGameData
    {
        /// <summary>
        /// The constant, not the class name, carries the table name, and the two differ
        /// ("Character.Info2" versus Infos2).
        /// </summary>
        public const string TableName = "Character.Info2";
        public string ID { get; set; }
        /// <summary>
        /// Rarity is typed as VerkoClient.EnumCharacterType from VerkoSdk, unlike the string rarity
        /// fields in Breeding and the string passed to GetCharacterLevelsId.
        /// </summary>
        public VerkoClient.EnumCharacterType Rarity { get; set; }
        public string Species { get; set; }
        public string RaceID { get; set; }
        public string RaceTokenID { get; set; }
        public string NameID { get; set; }
        public string DescID { get; set; }
        /// <summary>
        /// Price is held as a string, not a number.
        /// </summary>
        public string Price { get; set; }
        public int Speed { get; set; }
        public string TalentID { get; set; }
        public string SkillID { get; set; }
        /// <summary>
        /// Two level thresholds at which slots unlock, kept as separate ints.
        /// </summary>
        public int SlotUnlockAtLevel1 { get; set; }
        public int SlotUnlockAtLevel2 { get; set; }
        public bool IsNFT { get; set; }
        public string NFTTokenID { get; set; }
        public int TotalSupply { get; set; }
    }
    
    public class LevelsInfo : IGameData
    {
        public const string TableName = "Character.Levels.Info";
        public int Level { get; set; }
        public string FreeCharacterPriceID { get; set; }
        public string NFTCharacterPriceID { get; set; }
        /// <summary>
        /// Each level row pairs free and NFT character price IDs with a RequiredTokens count and a
        /// reward pool ID.
        /// </summary>
        public int RequiredTokens { get; set; }
        public string RewardPoolID { get; set; }
    }
    
    public class LevelsStat : IGameData
    {
        public const string TableName = "Character.Levels.Stats";
        public string ID { get; set; }
        public int Level { get; set; }
        public int Health { get; set; }
        public int Shield { get; set; }
        public int TalentPoints { get; set; }
        public int SkillLevel { get; set; }
        public decimal CrownEarnRate { get; set; }
        
        /// <summary>
        /// Maps an exact rarity name to a fixed ID; for example "Gold" gives "NFT_Ape_Gold".
        /// Matching is case-sensitive, so "gold" gives null.
        /// </summary>
        public static string GetCharacterLevelsId(string rarity)
        {
            switch (rarity)
            {
                case "Bronze":
                    return "NFT_Ape_Bronze";
                case "Silver":
                    return "NFT_Ape_Silver";
                case "Gold":
                    return "NFT_Ape_Gold";
                case "Epic":
                    return "NFT_Ape_Epic";
                case "Legendary":
                    return "NFT_Ape_Legendary";
                // Any other name, including null, falls to default and returns null, so callers
                // must handle a null ID.
                default: return null;
            }
        }
    }
    
    public class SkillInfo : IGameData
    {
        public const string TableName = "Character.Skills.Info";
        public string ID { get; set; }
        public string NameID { get; set; }
        public decimal Duration { get; set; }
        public decimal Cooldown { get; set; }
        public string Description { get; set; }
    }

    public class SkillUpgrade : IGameData
    {
        public const string TableName = "Character.Skills.Levels";
        public string ID { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// Param1 to Param3 are nullable, so a skill level can leave any of them unset, unlike
        /// Duration and the two charging values.
        /// </summary>
        public decimal? Param1 { get; set; }
        public decimal? Param2 { get; set; }
        public decimal? Param3 { get; set; }
        public decimal Duration { get; set; }
        public decimal ChargingDuration { get; set; }
        public decimal ChargingTimeForKill { get; set; }
    }
    
    public class Talent : IGameData
    {
        public const string TableName = "Character.Talents.Info";
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Category { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
    }
    
    public class TalentUpgrade : IGameData
    {
        public const string TableName = "Character.Talents.Cost";
        public int LearnCount { get; set; }
        public string FreePriceID { get; set; }
        public string NFTPriceID { get; set; }

        /// <summary>
        /// Returns FreePriceID when isNFT is false and NFTPriceID when it is true. The chosen
        /// property is returned as is, null included.
        /// </summary>
        public string GetPriceId(bool isNFT)
        {
            if (!isNFT) { return FreePriceID; }
            
            return NFTPriceID;
        }
    }
    
    public class Masteries : IGameData
    {
        public const string TableName = "Character.Masteries";
        public string CharacterType { get; set; }
        public int Level { get; set; }
        public string MissionID { get; set; }
        public int LevelReq { get; set; }
    }
    
    public class Breeding : IGameData
    {
        public const string TableName = "Character.Breeding";
        public string ParentSpecies { get; set; }
        public string ParentRarity { get; set; }
        public string ChildSpecies { get; set; }
        public string ChildRarity { get; set; }
        /// <summary>
        /// Chance is a decimal on each parent-to-child row. Nothing here checks its range or that
        /// the rows for one parent add up to any total.
        /// </summary>
        public decimal Chance { get; set; }
        public string RequiredEggItemID { get; set; }
    }
    
    public class Skins : IGameData
    {
        public const string TableName = "Character.Skins";
        public string CharacterType { get; set; }
        public string SkinID { get; set; }
        public string PricePoolID { get; set; }
        public string StatType { get; set; }
        public decimal StatValue { get; set; }
        /// <summary>
        /// VisibleStartDate is nullable, so a skin row may carry no start date.
        /// </summary>
        public DateTime? VisibleStartDate { get; set; }
    }
}
