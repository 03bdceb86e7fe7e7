/*
 * Persists one saved loadout of an account: weapon, character, Spawn and Death choices, six emote
 * slots, and name colour, portrait and frame choices. GetAccountLoadoutRequest turns a stored row
 * back into the request DTO, so stored and submitted loadouts share one field set.
 */
using WelsaLor.Data.Entities;
using Common.Dto.Player;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class AccountLoadout
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The attribute names the Account navigation, so AccountId is that relation's key column.
        /// Id stays the primary key, so one account may hold several loadouts.
        /// </summary>
        [ForeignKey("Account")]
        public string AccountId { get; set; }
        public PlayerAccount? Account { get; set; }

        /// <summary>
        /// Marks the chosen loadout among an account's rows; nothing in this class keeps it unique.
        /// </summary>
        public bool IsSelected { get; set; }
        public long Weapon { get; set; }
        public string CharacterId { get; set; }
        public string? Spawn { get; set; }
        public string? Death { get; set; }
        public string? Emote1 { get; set; }
        public string? Emote2 { get; set; }
        public string? Emote3 { get; set; }
        public string? Emote4 { get; set; }
        public string? Emote5 { get; set; }
        public string? Emote6 { get; set; }
        public string? NameColorId { get; set; }
        public string? PortraitIconId { get; set; }
        public string? FrameIconId { get; set; }

        /// <summary>
        /// Copies every loadout field except Id, AccountId and IsSelected into a new request. The
        /// copied values are strings or a long, so later edits to the request leave this row
        /// unchanged.
        /// </summary>
        public AccountLoadoutRequest GetAccountLoadoutRequest()
        {
            return new AccountLoadoutRequest
            {
                Weapon = Weapon,
                CharacterId = CharacterId,
                Spawn = Spawn,
                Death = Death,
                Emote1 = Emote1,
                Emote2 = Emote2,
                Emote3 = Emote3,
                Emote4 = Emote4,
                Emote5 = Emote5,
                Emote6 = Emote6,
                NameColorId = NameColorId,
                FrameIconId = FrameIconId,
                PortraitIconId = PortraitIconId
            };
        }

    }
}
