/*
 * Join row that links an account to a character, with active and selected flags, timestamps and an
 * optional MMR.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities;

public class AccountCharacter
{
    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }

    public string AccountId { get; set; }

    public int CharacterId { get; set; }
    [ForeignKey("CharacterId")]
    public Character Character { get; set; }

    public DateTime UtcUpdated { get; set; }

    public DateTime UtcCreated { get; set; }

    public bool IsActive { get; set; }
    
    public bool IsSelected { get; set; }

    /// <summary>
    /// Nullable, so a missing rating stays distinct from zero.
    /// </summary>
    public int? MMR { get; set; }
}
