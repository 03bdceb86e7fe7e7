/*
 * One indexed slot in a LoadOut. It holds an item id and the UTC time the slot last changed.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities;

public class LoadOutSlot
{
    [Key]
    public int Id { get; set; }
    public int LoadOutId { get; set; }
    [ForeignKey("LoadOutId")]
    public LoadOut LoadOut { get; set; }
    public string Name { get; set; }
    public int Index { get; set; }
    public string ItemId { get; set; }
    public DateTime UtcChanged { get; set; }
}
