/*
 * Per-account, per-character statistics for one date range. It holds kill, death and mode win
 * counts, two ratios, and rank fields stored beside the values they rank.
 */
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;

namespace Common.Data.Entities;

public class PlayerCharacterStat
{
    public string AccountId {get;set;} //PlayerProfile
    
    [ForeignKey("AccountId")]
    public PlayerAccount Account {get;set;}
    
    /// <summary>
    /// DateRangeId matches DateRange.Id by value only; no navigation or foreign-key attribute links
    /// them here.
    /// </summary>
    public int DateRangeId {get;set;}
    public string CharacterId {get;set;}
    public int TotalDeaths {get;set;}
    /// <summary>
    /// Nothing here derives Kill2DeathRatio or FFAWin2LossRatio from the counts, so whatever writes
    /// the counts has to update the ratios too.
    /// </summary>
    public decimal Kill2DeathRatio {get;set;}
    public decimal FFAWin2LossRatio { get;set; }
    public int TotalKills {get;set;}
    public int TotalKills_Rank {get;set;}
    public int OnevOneMode_Wins {get;set;}
    public int OnevOneMode_Wins_Rank {get;set;}
    public int TDNModeWins {get;set;}
    public int TDNModeWins_Rank {get;set;}
    public int FFAModeWins {get;set;}
    public int FFAModeLosses {get;set;}
    public int FFAModeWins_Rank {get;set;}
    public int GamesCount {get;set;}
    public int SessionsCount {get;set;}
    public decimal WinsPoints {get;set;}
    public int FirstBloodMatches {get;set;}
}
