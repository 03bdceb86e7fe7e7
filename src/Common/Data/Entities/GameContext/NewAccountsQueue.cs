/*
 * Holds a queued account entry with access and refresh tokens, creation time, ExpirationTimeUtc,
 * game data and API versions, an optional ClonedFrom value and a stored home-screen JSON payload.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class NewAccountsQueue
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The attribute names the Account navigation, making the nullable AccountId its foreign
        /// key, so a row may have no account linked.
        /// </summary>
        [ForeignKey("Account")]
        public string? AccountId { get; set; }
        public PlayerAccount? Account { get; set; }

        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        public DateTime UtcDateCreated { get; set; }
        public long ExpirationTimeUtc { get; set; }
        public string GameDataVersion { get; set; }
        public string ApiVersion { get; set; }
        public string? ClonedFrom { get; set; }

        public string? CallHomeScreenJson { get; set; }
    }
}
