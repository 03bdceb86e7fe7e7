/*
 * Lookup row giving a character ban reason's Name and Message.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext;

public class CharacterBanReason
{
    [Key]
    public int Id { get; set; }
    public string Name { get; set; }
    public string Message { get; set; }
}
