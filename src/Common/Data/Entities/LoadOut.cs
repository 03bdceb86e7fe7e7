/*
 * Loadout owned by one account for one character, with an optional name and a free-form type
 * string. LoadOutSlot rows point to it through LoadOutId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;


namespace Common.Data.Entities;

public class LoadOut
{
    [Key]
    public int Id { get; set; }
    public string AccountId { get; set; }
    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }
    public string CharacterId { get; set; }
    public string Name { get; set; }//LoadOut name(if needed)
    public string Type { get; set; }//LoadOut character class
}
