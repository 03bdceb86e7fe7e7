/*
 * Persists one matchmaking ticket keyed by its TicketId string: game version, region and ping
 * data, the player's IP and location, event and session ids, PlayerMmr, an expiry flag and a
 * State, with created, updated and used times.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext;

public class MatchmakerTicket
{
    [Key]
    public string TicketId { get; set; }
    public string GameVersion { get; set; }
    public string? PhotonRegion { get; set; }
    public string? RegionPingMap { get; set; }
    public string AccountId { get; set; }
    public string? Ip { get; set; }
    public string? Country { get; set; }
    public string? Continent { get; set; }
    public string? Region { get; set; }
    public string? EventId { get; set; }
    public string? EventSetupId { get; set; }
    public string? SessionId { get; set; }
    
    public int PlayerMmr { get; set; }
    
    public bool IsExpired { get; set; }
    public MatchmakerTicketStateEnum State { get; set; }

    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
    /// <summary>
    /// Not nullable, so an unused ticket still carries a value; a new object holds
    /// DateTime.MinValue until this is set.
    /// </summary>
    public DateTime UsedTimeUtc { get; set; }
}
