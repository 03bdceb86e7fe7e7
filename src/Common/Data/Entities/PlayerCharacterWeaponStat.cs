/*
 * Per-account statistics for one weapon used by one character within a date range. It covers kill
 * tiers, assists, attacks, hits and damage, with ranks for kills and assists.
 */
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;

namespace Common.Data.Entities;

public class PlayerCharacterWeaponStat //Weapon stat per character
{
    public string AccountId { get; set; } //PlayerProfil
    
    [ForeignKey("AccountId")]
    public PlayerAccount Account {get;set;}

    public int DateRangeId {get;set;}
    public string WeaponID { get; set; }
    /// <summary>
    /// CharacterId is the one field this adds to PlayerWeaponStat's weapon figures, splitting them
    /// per character.
    /// </summary>
    public string CharacterId { get; set; }
    public int PvPKills { get; set; }
    public int PvpKills_Rank { get; set; }
    public int PvPDoubleKills { get; set; }
    public int PvPMonsterKills { get; set; }
    public int PvPAssists { get; set; }
    public int PvPAssists_Rank { get; set; }
    public int PvPQuadKills { get; set; }
    public int PvPTripleKills { get; set; }
    public int TotalAttacks { get; set; }
    /// <summary>
    /// TotalDamageDone is a float, unlike the int counters.
    /// </summary>
    public float TotalDamageDone { get; set; }
    public int TotalHits { get; set; }
    public int GamesCount { get; set; }
    public int SessionsCount {get;set;}
}
