/*
 * Implements IHostingProviderService for a single LOCAL region, answering with fixed values and
 * making no outside calls. Init and ActivateStandbyRoom each wait 100 ms, and activation only
 * picks a suitable room from the list the caller passes in.
 */
using Common;
using Common.Dto.Matchmaker;
using GeoCoordinatePortable;

namespace WelsaLor.Services;

public class HostingProviderLocalService : IHostingProviderService
{
    public const string HOSTING_REGION = "LOCAL";
    private const int ACTIVATE_DELAY_IN_MS = 100;

    public async Task Init()
    {
        await Task.Delay(ACTIVATE_DELAY_IN_MS);
    }


    public async Task<Common.Dto.HostedPhotonSession?> ActivateStandbyRoom(ActivateStandbyRoomDto standByRoomModel)
    {
        await Task.Delay(ACTIVATE_DELAY_IN_MS);

        // Takes the first Local room in Standby in list order; no ranking is applied.
        PhotonGameRoom? standbyRoom = standByRoomModel.AvailableRooms
            .FirstOrDefault(r => r.HostingProvider == EnumHostingProvider.Local
                              && r.ServerState == EnumServerState.Standby);
        // With no Local room in Standby the caller gets null and no session is built.
        if (standbyRoom == null)
        {
            return null;
        }

        // The session reuses the chosen room's Photon region and takes its name as the session
        // name, with the hosting region fixed to LOCAL.
        return new Common.Dto.HostedPhotonSession()
        {
            HostingProvider = EnumHostingProvider.Local,
            HostingRegion = HOSTING_REGION,
            PhotonRegion = standbyRoom.PhotonRegion,
            SessionName = standbyRoom.Name
        };

    }


    /// <summary>
    /// Returns an empty list for any Photon region.
    /// </summary>
    public List<string> GetPreferredHostingRegions(string photonRegion)
    {
        return new List<string>();
    }

    public Dictionary<string, GeoCoordinate> GetPreferredHostingRegionsCoordinatesByPhotonRegion(string photonRegion)
    {
        return new()
        {
            {HOSTING_REGION, new GeoCoordinate(52.377956,4.89707) }, //Amsterdam
        };
    }



    /// <summary>
    /// Ignores the game version and offers LOCAL as the only location.
    /// </summary>
    public async Task<List<string>> GetAvailableStandbyLocations(Common.Data.Entities.GameVersion gameVersion)
    {
        return new List<string> { HOSTING_REGION };
    }


    /// <summary>
    /// Builds a successful ping result with fixed latency figures and a beacon session in Photon
    /// region "eu" with an empty session name.
    /// </summary>
    public static RegionPingResult GetFakePingResult()
    {
        return new RegionPingResult
        {
            Ping50Ms = 25,
            Ping90Ms = 33,
            Ping99Ms = 47,
            Succeeded = true,
            BeaconSession = new Common.Dto.HostedPhotonSession()
            {
                HostingProvider = EnumHostingProvider.Local,
                HostingRegion = HOSTING_REGION,
                PhotonRegion = "eu",
                SessionName = string.Empty
            }
        };
    }


}
