using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Common.Data.Entities.GameContext
{
    /// <summary>
    /// Audit entry for a change to a character.
    /// </summary>
    public class ManageNftsHistory
    {
        [Key]
        public int Id { get; set; }

        public string? IssuerId { get; set; }
        [ForeignKey("IssuerId")]
        public PlayerAccount? Issuer { get; set; }

        public string CharacterId { get; set; }
        /// <summary>
        /// Serialized as the enum name, not the number, so renaming a member changes the JSON.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ManageNftHistoryActionTypeEnum ActionType { get; set; }
        /// <summary>
        /// Old and new values are kept as text.
        /// </summary>
        public string? OldValue { get; set; }
        public string? NewValue { get; set; }
        public string? FreeText { get; set; }
        public DateTime UtcCreated { get; set; }
    }

    /// <summary>
    /// Kind of admin change to a character; the control panel that writes this table defines the
    /// values, and no member is referenced in this code.
    /// </summary>
    public enum ManageNftHistoryActionTypeEnum
    {
    }
}
