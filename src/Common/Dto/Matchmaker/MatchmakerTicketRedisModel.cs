using System;
using System.Collections.Generic;
using Common.Data.Entities;
using Common.Dto.Utils;

namespace Common.Dto.Matchmaker
{
    /// <summary>
    /// Ticket stored in Redis, which is why it is Serializable.
    /// </summary>
    [Serializable]
    public class MatchmakerTicketRedisModel
    {
        public string Id { get; set; }
        public string GameVersion { get; set; }
        public string ApiVersion { get; set; }
        public string PhotonAppId { get; set; }
        public string Ip { get; set; }
        public string AccountId { get; set; }
        public string EventId { get; set; }

        /// <summary>
        /// Event setup tied to this ticket's event.
        /// </summary>
        public string EventSetupId { get; set; }

        // Mmr of the player at the moment when the ticket was created. This mmr should not change even if the player mmr changes.
        public int PlayerMmr { get; set; }

        /// <summary>
        /// Matches played, read when the ticket was created.
        /// </summary>
        public int PlayerMatchesPlayed { get; set; }

        // Power of the player at the moment when the ticket was created. This power should not change even if the player power changes.
        public decimal PlayerPower { get; set; }
        public bool Expired { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime UpdatedUtc { get; set; }
        /// <summary>
        /// Time the ticket was consumed by a match.
        /// </summary>
        public DateTime UsedTimeUtc { get; set; }
        public MatchmakerTicketStateEnum State { get; set; }
        public GeoIpDto GeoIpInfo { get; set; }
        public HostedPhotonSession Session { get; set; }
        public List<RegionPingResult> RegionPingMap { get; set; }
    }
    
    /// <summary>
    /// A state change requested for one ticket.
    /// </summary>
    public class TicketIdState 
    {
        public string TicketId { set; get; }
        public MatchmakerTicketStateEnum NewState { set; get; }
    }
    
    /// <summary>
    /// Time-to-live values for each ticket state.
    /// </summary>
    public class TicketStatesTtls
    {
        public double Waiting { get; set; }
        public double Matched { get; set; }
        public double Used { get; set; }
    }
}
