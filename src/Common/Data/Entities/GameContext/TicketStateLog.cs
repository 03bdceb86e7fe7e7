/*
 * Logs a matchmaker ticket entering a state, with the UTC time it was set and the milliseconds
 * since that ticket's previous update.
 */
namespace Common.Data.Entities.GameContext;

using Common;
using System.ComponentModel.DataAnnotations;

public class TicketStateLog
{
    [Key]
    public int Id { get; set; }

    public string TicketId { get; set; }

    public MatchmakerTicketStateEnum State { get; set; }

    public DateTime SettingTimeUtc { get; set; }

    public double TimeDiffAfterLastUpdateMs { get; set; }
}
