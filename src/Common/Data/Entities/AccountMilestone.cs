/*
 * One row per account and milestone string, keyed by its own Id. No uniqueness on the pair is
 * declared here.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities;

public class AccountMilestone
{
    public int Id { get; set; }

    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }

    public string AccountId { get; set; }

    public string Milestone { get; set; }
}
