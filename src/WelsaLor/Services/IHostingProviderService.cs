/*
 * Contract for hosting providers: initialize, activate a standby room, list standby locations for
 * a game version, and map a Photon region to preferred hosting regions and their coordinates.
 */
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.Matchmaker;

namespace WelsaLor.Services;

public interface IHostingProviderService
{
    Task Init();

    Task<HostedPhotonSession> ActivateStandbyRoom(ActivateStandbyRoomDto standByRoomModel);

    Task<List<string>> GetAvailableStandbyLocations(GameVersion gameVersion);

    List<string> GetPreferredHostingRegions(string photonRegion);

    Dictionary<string, GeoCoordinatePortable.GeoCoordinate> GetPreferredHostingRegionsCoordinatesByPhotonRegion(string photonRegion);
}
