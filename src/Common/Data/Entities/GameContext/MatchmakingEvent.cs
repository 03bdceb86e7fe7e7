/*
 * Records a matchmaking event of one MatchmakingEventTypeEnum kind at DateUtc, tagged with hosting
 * region, hosting provider and game version.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext
{
    public class MatchmakingEvent
    {
        [Key]
        public int Id { get; set; }
        public MatchmakingEventTypeEnum EventType { get; set; }
        public DateTime DateUtc { get; set; }
        public string HostingRegion { get; set; }
        public EnumHostingProvider HostingProvider { get; set; }
        public string GameVersion { get; set; }
    }
}
