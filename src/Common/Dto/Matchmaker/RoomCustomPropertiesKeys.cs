/*
 * Holds the key names for a room's custom properties: one string per room field, such as
 * ServerState, EventId or LobbyExpireTimeUtc, plus IsBeacon.
 */
namespace Common.Dto.Matchmaker
{
    public class RoomCustomPropertiesKeys
    {
        public string ServerState { get; set; }
        public string EventId { get; set; }
        public string HostProvider { get; set; }
        public string HostRegion { get; set; }
        public string IsBeacon { get; set; }
        public string CreatedUtc { get; set; }
        public string GmBuild { get; set; }
        public string PfBuild { get; set; }
        public string LobbyExpireTimeUtc { get; set; }
    }
}
