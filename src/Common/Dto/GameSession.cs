/*
 * Matchmaking replies that point a player at a hosted Photon session. The session is described by
 * its name, its Photon region, and the hosting region and provider where the game server runs.
 */
using System;
using static VerkoSdk.VerkoClient;

namespace Common.Dto {
    [Serializable]
    public class LookForGameResponse : BaseResponse {
        public HostedPhotonSession Session { get; set; }
    }

    [Serializable]
    public class HostedPhotonSession {
        public string SessionName { get; set; }
        public string PhotonRegion { get; set; }
        public string HostingRegion { get; set; }
        public EnumHostingProvider HostingProvider { get; set; }

        /// <summary>
        /// Declaring the four-argument constructor removes the implicit parameterless one, so this
        /// constructor keeps argument-free construction available.
        /// </summary>
        public HostedPhotonSession() {}

        public HostedPhotonSession(string sessionName, string photonRegion, string hostingRegion,
            EnumHostingProvider hostingProvider) {
            SessionName = sessionName;
            PhotonRegion = photonRegion;
            HostingRegion = hostingRegion;
            HostingProvider = hostingProvider;
        }
    }
}
