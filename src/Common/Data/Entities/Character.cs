/*
 * Game character record with level, talent points, perks, arena ladder data and many obsolete
 * legacy stats. It has helpers that build NFT stat lists and decide whether a talent can be
 * learned. Talent learn counts live in three numbered fields, and GetTalentLearnCount and
 * IsLearnEnabled both map categories 1 to 3 onto them.
 */
using WelsaLor.Data;
using System.ComponentModel.DataAnnotations;
using VerkoSdk;
using static VerkoSdk.VerkoClient;

namespace Common.Data.Entities;

public class Character
{
    [Key]
    public int Id { get; set; }

    public bool IsNft { get; set; }

    public string Name { get; set; }

    public string ImageURL { get; set; }

    public int Level { get; set; }

    [Obsolete]
    public decimal XP { get; set; }

    public decimal CharacterToken { get; set; }

    public int TalentPoints { get; set; }

    public int TalentLearnCount { get; set; }

    public int TalentLearnCount2 { get; set; }

    public int TalentLearnCount3 { get; set; }

    public string InternalId { get; set; }

    public string UniqueId { get; set; }
    
    public string RarityClass { get; set; }

    public string Perk1 { get; set; }
    
    public string Perk2 { get; set; }

    /// <summary>
    /// Tier of Perk2; with CharacterTalentTiers it gives the talent tier of the character.
    /// </summary>
    public int Perk2TierId { get; set; }
    
    [Obsolete]
    public int Perk1Value { get; set; }
    
    [Obsolete]
    public int? Perk2Value { get; set; }

    [Obsolete]
    public int ELOScore { get; set; }

    [Obsolete]
    public int Vitality { get; set; }

    [Obsolete]
    public int Agility { get; set; }

    [Obsolete]
    public int Defense { get; set; }

    public string Attributes { get; set; }

    [Obsolete]
    public decimal Energy { get; set; }

    [Obsolete]
    public decimal DailyEnergyLimit { get; set; }

    public DateTime UtcUpdated { get; set; }

    public DateTime UtcCreated { get; set; }

    [Obsolete]
    public DateTime? LastEnergyUpdated { get; set; }

    [Obsolete]
    public string EnergyDecreaseSession_Id { get; set; }

    [Obsolete]
    public string LastPropertyUpdated { get; set; }

    [Obsolete]
    public DateTime? LastPropertyUpdateTime { get; set; }

    [Obsolete]
    public int RerollCount { get; set; }

    public int ArenaLadderId { get; set; }

    public int ArenaTrophies { get; set; }

    public DateTime? UtcLadderUpdated { get; set; }
    
    public List<CharacterTalent> CharacterTalents { get; set; }

    /// <summary>
    /// Queries the context's CharacterTalents table filtered by this Id instead of reading the
    /// CharacterTalents navigation, so it works when that list is not loaded. Each call runs a
    /// database query.
    /// </summary>
    public List<NFTStat> GetNftDynamicDataStats(WelsaLor.Data.GameContext gameContext)
    {
        return gameContext.CharacterTalents.Where(x => x.CharacterId == Id)
            .Select(x=>new NFTStat
            {
                name = x.TalentId,
                value = x.Level
            })
            .ToList();
    }

    /// <summary>
    /// Perk1 is always added, even when it is empty or null, while Perk2 is added only when it is
    /// non-empty. Both use the fixed value 10.
    /// </summary>
    public List<NFTStat> GetNftPerkStats()
    {
        var nftPerkList = new List<NFTStat>
        {
            new()
            {
                name = Perk1,
                value = 10
            }
        };

        if (!string.IsNullOrEmpty(Perk2))
        {
            nftPerkList.Add(new()
            {
                name = Perk2,
                value = 10
            });
        }

        return nftPerkList;
    }

    /// <summary>
    /// Categories outside 1 to 3 report 0.
    /// </summary>
    public int GetTalentLearnCount(int category)
    {
        return category switch
        {
            1 => TalentLearnCount,
            2 => TalentLearnCount2,
            3 => TalentLearnCount3,
            _ => 0
        };
    }

    /// <summary>
    /// Allows learning in a category already started, or in a new one while fewer than
    /// maxCategoryCount categories have a positive count. Example: counts 2, 0, 1 with a max of 2
    /// give started categories {1, 3}, so category 3 is allowed and category 2 is not. Out-of-range
    /// categories pass only while under the limit.
    /// </summary>
    public bool IsLearnEnabled(int category, int maxCategoryCount)
    {
        List<int> nonZeroCategories = new List<int>();

        if (TalentLearnCount > 0)
        {
            nonZeroCategories.Add(1);
        }

        if (TalentLearnCount2 > 0)
        {
            nonZeroCategories.Add(2);
        }

        if (TalentLearnCount3 > 0)
        {
            nonZeroCategories.Add(3);
        }

        return nonZeroCategories.Contains(category) || nonZeroCategories.Count < maxCategoryCount;
    }
}
