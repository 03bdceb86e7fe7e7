/*
 * Learned talent level per character and talent id, with the lowest display tier and a change
 * date, plus creation and cloud conversion helpers.
 */
using Common.Dto;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class CharacterTalent
    {
        public int CharacterId { get; set; }
        
        [ForeignKey("CharacterId")]
        public Character Character { get; set; }

        public string TalentId { get; set; }
        
        public int Level { get; set; }

        /// <summary>
        /// Lowest talent tier at which the talent is shown.
        /// </summary>
        public int MinimumTier { get; set; }

        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Sends only the ids and the level; MinimumTier and ChangeDate stay on the server side.
        /// </summary>
        public CharacterTalentCloudData CreateCloudData(string characterId)
        {
            return new CharacterTalentCloudData()
            {
                CharacterId = characterId,
                TalentId = TalentId,
                Level = Level
            };
        }
        /// <summary>
        /// New talents start at level 0. MinimumTier stays 0 and ChangeDate stays default(DateTime)
        /// until the caller sets them.
        /// </summary>
        public static CharacterTalent Create(int characterId, string talentId)
        {
            return new CharacterTalent()
            {
                CharacterId = characterId,
                TalentId = talentId,
                Level = 0
            };
        }
    }
}
