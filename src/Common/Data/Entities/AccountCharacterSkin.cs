/*
 * Records a skin an account has for one character, whether it is owned and selected, and converts
 * it to cloud data.
 */
using WelsaLor.Data.Entities;
using Common.Dto;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class AccountCharacterSkin
    {
        public string AccountId { get; set; }

        [ForeignKey("AccountId")]
        public PlayerAccount Account { get; set; }

        public int CharacterId { get; set; }

        [ForeignKey("CharacterId")]
        public Character Character { get; set; }

        public string SkinId { get; set; }

        public bool Owned { get; set; }

        public DateTime UtcCreated { get; set; }

        public bool IsSelected { get; set; }


        /// <summary>
        /// The caller supplies the character id as a string because the cloud shape uses a string
        /// while this row keys by int. UtcCreated and the navigations are dropped.
        /// </summary>
        public AccountCharacterSkinCloudData CreateCloudData(string characterId)
        {
            return new AccountCharacterSkinCloudData
            {
                CharacterId = characterId,
                SkinId = SkinId,
                Owned = Owned,
                IsSelected = IsSelected
            };
        }
    }
}
