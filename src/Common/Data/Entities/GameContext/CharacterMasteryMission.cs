/*
 * Holds an account's score on one mastery mission of a character, with its last change time.
 * CreateCloudData copies the five scalar fields into CharacterMasteryMissionCloudData. Account is
 * not copied, so it need not be loaded first.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class CharacterMasteryMission
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }
        public string CharacterId { get; set; }
        public string MissionID { get; set; }
        public int Score { get; set; }
        public DateTime ChangedUTC { get; set; }

        public Dto.CharacterMasteryMissionCloudData CreateCloudData()
        {
            return new Common.Dto.CharacterMasteryMissionCloudData
            {
                AccountId = AccountId,
                CharacterId = CharacterId,
                MissionID = MissionID,
                Score = Score,
                ChangedUTC = ChangedUTC

            };
        }
    }
}
