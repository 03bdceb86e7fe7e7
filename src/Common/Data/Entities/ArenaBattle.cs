/*
 * One battle result for an arena entry, tied to AccountArena by ArenaId, with crowns, score,
 * trophies and outcome codes, copied into cloud data.
 */
using Common.Dto;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class ArenaBattle
    {
        public int ArenaId { get; set; }
        [ForeignKey("ArenaId")]
        public AccountArena Arena { get; set; }

        public string CharacterId { get; set; }

        public DateOnly Date { get; set; }

        public int BattleId { get; set; }

        public DateTime ChangeTime { get; set; }

        public int Crown { get; set; }
        
        public int Score { get; set; }

        public int Trophies { get; set; }

        public int MatchResult { get; set; }

        public int CharacterBorrowType { get; set; }

        /// <summary>
        /// Date is widened to a DateTime at midnight of the same day, and the Arena navigation is
        /// not copied. MatchResult and CharacterBorrowType pass through as raw ints with no
        /// validation.
        /// </summary>
        public ArenaBattleCloudData CreateArenaBattleCloudData()
        {
            return new ArenaBattleCloudData()
            {
                ArenaId = ArenaId,
                CharacterId = CharacterId,
                Date = Date.ToDateTime(TimeOnly.MinValue),
                BattleId = BattleId,
                ChangeTime = ChangeTime,
                Crown = Crown,
                Score = Score,
                Trophies = Trophies,
                MatchResult = MatchResult,
                CharacterBorrowType = CharacterBorrowType
            };
        }
    }
}
