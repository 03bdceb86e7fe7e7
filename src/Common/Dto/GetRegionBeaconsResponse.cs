/*
 * Reply listing hosted Photon sessions that serve as region beacons.
 */
using System.Collections.Generic;

namespace Common.Dto {
    public class GetRegionBeaconsResponse : BaseResponse {
        public List<HostedPhotonSession> Beacons { get; set; }
    }
}
