/*
 * Defines ticket and provider-preference DTOs, plus a comparer that ranks candidate Photon rooms
 * for one player. The comparer decides in stages, and each stage is reached only when the earlier
 * ones tie. The stages are average probe ping when host regions differ, provider preference from
 * the policy, whether a room has active tickets, how close the room's rating or average power is
 * to the player's, and finally the active ticket count. Ping results, tickets and the player's
 * values are captured through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Entities.GameContext;
using Common.Dto;
using Common.Dto.Matchmaker;
using Common.Services;

namespace Common.Matchmaker
{
    [Serializable]
    public class ServerTicketInfo
    {
        public MatchmakerTicketStateEnum State { get; set; }
        public string TicketId { get; set; } = null!;
        public bool Expired { get; set; }
    }

    [Serializable]
    public class ShortTicketInfo
    {
        public HostedPhotonSession? Session { get; set; }
        public MatchmakerTicketStateEnum State { get; set; }
        public string TicketId { get; set; } = null!;
        public bool Expired { get; set; }
    }

    [Serializable]
    public class HostProviderPreference
    {
        public EnumHostingProvider Provider { get; set; }
        public double Weight { get; set; }
    }

    public class PhotonRoomComparer(
        RoomSelectionPolicy policy,
        List<RegionPingResult> regionPingMap,
        List<MatchmakerTicketRedisModel> tickets,
        int playerMmr,
        decimal playerPower,
        int regAveragePingCompTreshold,
        MatchmakingTicketOrderingTypeEnum orderingType) : IComparer<PhotonGameRoom>
    {
        public int Compare(PhotonGameRoom? x, PhotonGameRoom? y)
        {
            if (x == null)
                return 1;
            if (y == null)
                return -1;

            // A null or empty ping list makes the lifted comparison false, so ping is ignored.
            // Rooms in the same host region also skip this step.
            if (regionPingMap?.Count > 0 && x.HostRegion != y.HostRegion)
            {
                var xRegionPings = regionPingMap.Where(ping => ping.Succeeded && x.PhotonRegion == ping.BeaconSession.PhotonRegion && x.HostRegion == ping.BeaconSession.HostingRegion);
                var yRegionPings = regionPingMap.Where(ping => ping.Succeeded && y.PhotonRegion == ping.BeaconSession.PhotonRegion && y.HostRegion == ping.BeaconSession.HostingRegion);
                // Only successful probes whose Photon region and host region both match the room
                // count toward the average. With none, the average is null rather than zero.
                var xAveragePing = xRegionPings.Count() > 0 ? xRegionPings.Average(ping => ping.Ping90Ms) : (double?)null;
                var yAveragePing = yRegionPings.Count() > 0 ? yRegionPings.Average(ping => ping.Ping90Ms) : (double?)null;

                // Example: with a threshold of 30, averages of 40 and 90 differ by 50, so the 40
                // ms room sorts first. A 20 ms gap falls through to provider order.
                if (xAveragePing.HasValue && yAveragePing.HasValue && Math.Abs(xAveragePing.Value - yAveragePing.Value) > regAveragePingCompTreshold)
                    return xAveragePing.Value.CompareTo(yAveragePing.Value);

                // A room with measured ping sorts before one without. When neither has any, ping
                // is skipped entirely.
                if (xAveragePing.HasValue && !yAveragePing.HasValue)
                    return -1;
                if (!xAveragePing.HasValue && yAveragePing.HasValue)
                    return 1;
            }

            // The lower ordinal returned by the policy sorts first.
            var xProviderOrd = policy.GetPreferredProviderOrd(x.HostingProvider);
            var yProviderOrd = policy.GetPreferredProviderOrd(y.HostingProvider);
            var providerOrder = xProviderOrd.CompareTo(yProviderOrd);
            if (providerOrder != 0)
                return providerOrder;

            int xActiveTickets = MatchmakingUtilService.GetRoomActiveTickets(x, tickets).Count;
            int yActiveTickets = MatchmakingUtilService.GetRoomActiveTickets(y, tickets).Count;
            
            // Rooms without active tickets sort last; when both have none, they are treated as
            // equal.
            if (xActiveTickets == 0)
                return yActiveTickets == 0 ? 0 : 1;
            if (yActiveTickets == 0)
                return -1;
            
            // Ordering types other than MMR and POWER, and ties within them, fall through to the
            // ticket count.
            switch (orderingType)
            {
                case MatchmakingTicketOrderingTypeEnum.MMR:
                {
                    var xRating = MatchmakingUtilService.GetRoomRating(x, tickets);
                    var yRating = MatchmakingUtilService.GetRoomRating(y, tickets);
                    // Example: with a player MMR of 1500, room ratings of 1450 and 1600 give
                    // distances of 50 and 100, so the 1450 room sorts first.
                    var ratingOrder = Math.Abs(xRating - playerMmr).CompareTo(Math.Abs(yRating - playerMmr));
                    if (ratingOrder != 0)
                        return ratingOrder;
                    break;
                }
                case MatchmakingTicketOrderingTypeEnum.POWER:
                {
                    var xPower = MatchmakingUtilService.GetRoomAveragePower(x, tickets);
                    var yPower = MatchmakingUtilService.GetRoomAveragePower(y, tickets);
                    var powerOrder = Math.Abs(xPower - playerPower).CompareTo(Math.Abs(yPower - playerPower));
                    if (powerOrder != 0)
                        return powerOrder;
                    break;
                }
            }
            
            // The arguments are swapped so busier rooms come first. With x at 3 tickets and y at
            // 1, this gives 1.CompareTo(3), which is -1.
            return yActiveTickets.CompareTo(xActiveTickets);
        }
    }
}
