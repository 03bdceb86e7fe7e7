/*
 * Stores an account's mastery level for one character, with its last change time. CreateCloudData
 * copies the four scalar fields into CharacterMasteryCloudData without the Account navigation.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class CharacterMastery
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }
        public string CharacterId { get; set; }
        public int MasteryLevel { get; set; }
        public DateTime ChangedUTC { get; set; }

        public Dto.CharacterMasteryCloudData CreateCloudData()
        {
            return new Common.Dto.CharacterMasteryCloudData
            {
                AccountId = AccountId,
                CharacterId = CharacterId,
                MasteryLevel = MasteryLevel,
                ChangedUTC = ChangedUTC

            };
        }
    }
}
