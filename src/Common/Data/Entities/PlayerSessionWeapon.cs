/*
 * One weapon's results within a single player session: kill tiers, assists, attacks, hits, damage
 * and first blood, plus the XP, level, wear and MMR changes it produced.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;

namespace Common.Data.Entities;

public class PlayerSessionWeapon
{
    /// <summary>
    /// The database generates this identity value on insert.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }
    /// <summary>
    /// Here ForeignKey names the navigation property PlayerSession rather than a column, binding
    /// this column to that navigation.
    /// </summary>
    [ForeignKey("PlayerSession")]
    public long PlayerSessionId { get; set; }
    public PlayerSession PlayerSession { get; set; }
    public string WeaponID { get; set; }
    public long Weapon { get; set; }
    public int PvPAssists { get; set; }
    public int PvPDoubleKills { get; set; }
    public int PvPKills { get; set; }
    public int PvPMonsterKills { get; set; }
    public int RevengeKills { get; set; }
    public int TeamKills { get; set; }
    public bool FirstBlood { get; set; }
    public int PvPQuadKills { get; set; }
    public int PvPTripleKills { get; set; }
    public int TotalAttacks { get; set; }
    public float TotalDamageDone { get; set; }
    public int TotalHits { get; set; }
    public int XPDelta { get; set; }
    public int LevelDelta { get; set; }
    public decimal WearDelta { get; set; }
    /// <summary>
    /// Nothing here checks that MMRChange equals PostMatchWeaponMMR minus PreMatchWeaponMMR, for
    /// example 1215 minus 1200 giving 15.
    /// </summary>
    public int MMRChange { get; set; }
    public int PreMatchWeaponMMR { get; set; }
    public int PostMatchWeaponMMR { get; set; }
}
