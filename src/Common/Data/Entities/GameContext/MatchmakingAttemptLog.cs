/*
 * Logs a matchmaking attempt for an account and TicketId, with its UTC time and a
 * RegionPingsStatus value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class MatchmakingAttemptLog
    {
        [Key]
        public int Id { get; set; }
        public string AccountId { get; set; }
        public string TicketId { get; set; }
        public DateTime UtcTimestamp { get; set; }
        public RegionPingsStatus RegionPingsStatus { get; set; }
    }
}
