/*
 * Orders region ping probe results so that the best candidate sorts first. Nulls sort last, and
 * failed probes sort after successful ones. Between two successful probes in different hosting
 * regions, a ping gap above the threshold decides. Otherwise the policy's provider ordinal
 * decides, then the lower ping.
 */
using Common.Dto.Matchmaker;
using Common.Data.Entities.GameContext;

namespace Common.Matchmaker;

public class RegionPingComparer(RoomSelectionPolicy policy, int regPingCompTreshold) : IComparer<RegionPingResult>
{
    public int Compare(RegionPingResult? x, RegionPingResult? y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (x == null)
        {
            return 1;
        }

        if (y == null)
        {
            return -1;
        }

        // When both probes failed, they compare as equal.
        if (!x.Succeeded)
        {
            return y.Succeeded ? 1 : 0;
        }

        if (!y.Succeeded)
        {
            return -1;
        }

        // Example: with a threshold of 20, pings of 50 and 65 differ by 15, so provider order
        // decides despite the lower ping. Probes in the same region always skip this check.
        if (x.BeaconSession.HostingRegion != y.BeaconSession.HostingRegion)
        {
            var xPing = x.Ping90Ms;
            var yPing = y.Ping90Ms;

            if (Math.Abs(xPing - yPing) > regPingCompTreshold)
            {
                return xPing.CompareTo(yPing);
            }
        }
       
        var xOrd = policy.GetPreferredProviderOrd(x.BeaconSession.HostingProvider);
        var yOrd = policy.GetPreferredProviderOrd(y.BeaconSession.HostingProvider);
        var providerOrder = xOrd.CompareTo(yOrd);
        if (providerOrder != 0)
            return providerOrder;
        
        return x.Ping90Ms.CompareTo(y.Ping90Ms);
    }
}
