/*
 * Per-account statistics for one weapon in a date range, with no character split. It has the same
 * counters and ranks as PlayerCharacterWeaponStat without CharacterId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;

namespace Common.Data.Entities;

public class PlayerWeaponStat  //Weapon stat in general
{
   public string AccountId { get; set; } //PlayerProfile
   
   [ForeignKey("AccountId")]
   public PlayerAccount Account {get;set;}

   /// <summary>
   /// This is a plain int with no navigation to DateRange.
   /// </summary>
   public int DateRangeId {get;set;}
   public string WeaponID { get; set; }
   public int PvPKills { get; set; }
   public int PvpKills_Rank { get; set; }
   public int PvPDoubleKills { get; set; }
   public int PvPMonsterKills { get; set; }
   public int PvPAssists { get; set; }
   public int PvPAssists_Rank { get; set; }
   public int PvPQuadKills { get; set; }
   public int PvPTripleKills { get; set; }
   public int TotalAttacks { get; set; }
   public float TotalDamageDone { get; set; }
   public int TotalHits { get; set; }
   public int GamesCount { get; set; }
   public int SessionsCount {get;set;}
}
