/*
 * Per-account statistics for a date range across all characters. It has the same counters, ratios
 * and ranks as PlayerCharacterStat without CharacterId, plus a last-character-update time and two
 * extra rank fields that start at zero.
 */
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;

namespace Common.Data.Entities;

public class PlayerStat
{
    // Character Stats Proto //PlayerStatResult or PlayerLeaderbiardResult (Playerfab api)
    public string AccountId {get;set;} //PlayerProfil
    
    [ForeignKey("AccountId")]
    public PlayerAccount Account {get;set;}
    public int DateRangeId {get;set;}
    public int TotalDeaths {get;set;}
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
    public int GamesCount {get;set;} //TotalMatches
    public int SessionsCount {get;set;}
    public decimal WinsPoints {get;set;}
    public int FirstBloodMatches {get;set;}
    /// <summary>
    /// Null until it is first set, which marks rows that were never updated apart from those with a
    /// real timestamp.
    /// </summary>
    public DateTime? LastCharacterUpdated {get;set;} = null; 
    public int ValidNftFFaWinsRank {get;set;} = 0;
    public int ValidNftKillsRank {get;set;} = 0;
}
