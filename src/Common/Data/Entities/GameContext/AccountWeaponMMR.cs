/*
 * Stores an MMR value for an account and a GameDataId under its own integer key.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext;

public class AccountWeaponMMR
{
    [Key]
    public int Id { get; set; }
    public string? AccountId { get; set; }
    public string? GameDataId { get; set; }
    public int MMR { get; set; }
}
