/*
 * Per-account crafting record with its own long key. It holds the item being crafted, the time it
 * finishes and whether it has been collected.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;

namespace Common.Data.Entities;

public class ItemCrafting
{
    [Key]
    public long Id { get; set; }
    /// <summary>
    /// Player account
    /// </summary>
    public string AccountId { get; set; }

    /// <summary>
    /// Player account
    /// </summary>
    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }
    public string ItemId { get; set; }
    public DateTime EndTime { get; set; }
    public bool Collected { get; set; }
}
