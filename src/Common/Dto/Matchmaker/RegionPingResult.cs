/*
 * One region ping result: the beacon session pinged, a Succeeded flag and three integer ping
 * figures.
 */
using System;

namespace Common.Dto.Matchmaker
{
    [Serializable]
    public class RegionPingResult
    {
        public HostedPhotonSession BeaconSession { get; set; }
        public bool Succeeded { get; set; }
        public int Ping50Ms { get; set; }
        public int Ping90Ms { get; set; }
        public int Ping99Ms { get; set; }
    }
}
