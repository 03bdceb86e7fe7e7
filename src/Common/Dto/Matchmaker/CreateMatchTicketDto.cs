/*
 * Data for creating a matchmaking ticket: region ping results, geo-IP info, event, IP, game
 * version, account and the player's MMR, power and match count.
 */
using System.Collections.Generic;
using Common.Dto.Utils;

namespace Common.Dto.Matchmaker
{
    public class CreateMatchTicketDto
    {
        public List<RegionPingResult> RegionPingMap { get; set; }
        public GeoIpDto GeoIpInfo { get; set; }
        public string EventId { get; set; }
        public string Ip { get; set; }
        public string GameVersion { get; set; }
        public string AccountId { get; set; }
        public int PlayerMmr { get; set; }
        public decimal PlayerPower { get; set; }
        public int PlayerMatchesPlayed { get; set; }
    }
}
