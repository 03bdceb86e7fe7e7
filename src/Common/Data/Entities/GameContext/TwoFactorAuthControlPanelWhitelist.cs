/*
 * Lists account IDs on the two-factor control-panel whitelist, with an explicitly named database
 * index on AccountId for lookups by account.
 */
namespace Common.Data.Entities.GameContext;

using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

[Index(nameof(AccountId), Name = "IX_TwoFactorAuthControlPanelWhitelist_AccountId")]
public class TwoFactorAuthControlPanelWhitelist
{
    [Key]
    public int Id { get; set; }

    public string AccountId { get; set; }

    public DateTime UtcCreated { get; set; }
}
