/*
 * Picks hosted rooms and location lists for one hosting provider. ActivateStandbyRoom works only
 * on the room list the caller passes in and never touches the database.
 * GetAvailableStandbyLocations opens its own DI scope to read per-build location requirements from
 * GameContext and keeps only locations with a positive count. The two GetPreferred methods are
 * fixed lookup tables keyed by the same Photon region codes: one gives place names and the other
 * gives coordinates for those same names. The two data-driven methods log failures and return
 * null, so callers must treat null as "nothing usable".
 */
using Common.Data.Entities;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WelsaLor.Services;
using Newtonsoft.Json;
using GeoCoordinatePortable;
using Common.Dto;
using Common.Dto.Matchmaker;

namespace Common.Services.HostingProviderServices
{
    public class HostingProviderGameyeService : IHostingProviderService
    {
        private readonly ILogger<HostingProviderGameyeService> logger;

        /// <summary>
        /// Lets each call resolve a GameContext inside its own short-lived scope instead of holding
        /// one context for the life of this service.
        /// </summary>
        private readonly IServiceScopeFactory scopeFactory;

        public HostingProviderGameyeService(ILoggerFactory loggerFactory, IServiceScopeFactory scopeFactory)
        {
            logger = loggerFactory.CreateLogger<HostingProviderGameyeService>();
            this.scopeFactory = scopeFactory;
        }

        public async Task Init()
        {

        }

        //Hosting provider Gameye returns region directly, therefore only RoomName is needed.
        public async Task<HostedPhotonSession> ActivateStandbyRoom(ActivateStandbyRoomDto standByRoomModel)
        {
            try
            {
                // A null or empty list returns null, the same result as "no matching room", so the
                // caller cannot tell the two apart.
                if (standByRoomModel.AvailableRooms == null || standByRoomModel.AvailableRooms.Count == 0)
                {
                    return null;
                }


                // All four conditions must hold at once: provider, Standby state, an exact
                // HostRegion string match and the same GmBuild. Ascending CreatedUtc makes the
                // oldest match win. For example, with two matching standby rooms the one created
                // first is returned.
                var standbyRoom = standByRoomModel.AvailableRooms!
                    .Where(x => x.HostingProvider == EnumHostingProvider.Gameye && x.ServerState == EnumServerState.Standby && x.HostRegion == standByRoomModel.HostingRegion && x.GmBuild == standByRoomModel.GameVersion.GmBuild)
                    .OrderBy(x => x.CreatedUtc).FirstOrDefault();

                if (standbyRoom == null)
                {
                    return null;
                }

                // Only builds a session descriptor. The Photon region is derived from the
                // requested HostingRegion, which is also passed through unchanged. Nothing here
                // changes the chosen room's ServerState, so the room is still Standby in the list
                // afterwards.
                return new HostedPhotonSession(standbyRoom.Name, MatchmakingUtilService.GetPhotonRegionByHostRegion(standByRoomModel.HostingRegion), standByRoomModel.HostingRegion, EnumHostingProvider.Gameye);
            }
            catch (Exception e)
            {
                // Any exception, such as a null GameVersion, is logged by message only and turned
                // into null.
                logger.LogError($"Failed to activate room - " + e.Message);
                return null;
            }
        }

        public async Task<List<string>> GetAvailableStandbyLocations(GameVersion gameVersion)
        {
            try
            {
                // The using declaration disposes the scope, and the GameContext with it, when the
                // method returns.
                using var serviceScope = scopeFactory.CreateAsyncScope();

                var gameContext = serviceScope.ServiceProvider.GetRequiredService<GameContext>();

                // The query is read-only, so AsNoTracking skips change tracking. It takes one
                // requirements row for this build and provider.
                var orchestrationLocations = await gameContext.OrchestrationLocationRequirements
                    .AsNoTracking()
                    .Where(x => x.BuildId == gameVersion.GmBuild && x.HostProvider == EnumHostingProvider.Gameye)
                    .FirstOrDefaultAsync();
                if (orchestrationLocations == null)
                {
                    // The exception is caught just below, so a missing row reaches the caller as
                    // null, like any other failure.
                    throw new Exception("Failed to find game asset by Build " + gameVersion.GmBuild);
                }
                // LocationRequirements holds a JSON object that maps a location name to a count.
                // For example, {"Tokyo":2,"Seoul":0} gives ["Tokyo"]. A null or malformed string
                // throws and ends in null.
                return JsonConvert.DeserializeObject<Dictionary<string, int>>(orchestrationLocations.LocationRequirements)
                    .Where(x => x.Value > 0)
                    .Select(x => x.Key)
                    .ToList();
            }
            catch (Exception e)
            {
                logger.LogError($"Failed to get available locations - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Switching on a string with constant patterns sends null and any unknown code to the
        /// discard arm, which yields an empty list. A new list is built on every call.
        /// </summary>
        public List<string> GetPreferredHostingRegions(string photonRegion)
        {
            return photonRegion switch
            {
                "asia" => new List<string> { "Hong Kong", "Singapore", "Sydney", "Mumbai" },
                "jp" => new List<string> { "Tokyo" },
                "eu" => new List<string> { "Warsaw", "Amsterdam", "Frankfurt", "London", "Madrid", "Paris" },
                "sa" => new List<string> { "Sao Paulo" },
                "us" => new List<string> { "Ashburn", "Chicago", "Florida", "Dallas", "Miami", "Manassas", "New York", "Washington DC" },
                "usw" => new List<string> { "Los Angeles", "San Jose", "Seattle" },
                "kr" => new List<string> { "Seoul" },
                _ => new List<string>()
            };
        }

        /// <summary>
        /// Covers the same region codes and place names as GetPreferredHostingRegions, with each
        /// value built as GeoCoordinate(latitude, longitude). The asia entries are listed in a
        /// different order, which does not affect dictionary lookup by name.
        /// </summary>
        public Dictionary<string, GeoCoordinate> GetPreferredHostingRegionsCoordinatesByPhotonRegion(string photonRegion)
        {
            return photonRegion switch
            {
                "asia" => new Dictionary<string, GeoCoordinate> { { "Mumbai", new GeoCoordinate(19.07609, 72.877426) }, { "Hong Kong", new GeoCoordinate(22.302711, 114.177216) }, { "Singapore", new GeoCoordinate(1.29027, 103.851959) }, { "Sydney", new GeoCoordinate(-33.865143, 151.209900) } },
                "jp" => new Dictionary<string, GeoCoordinate> { { "Tokyo", new GeoCoordinate(35.652832, 139.839478) } },
                "eu" => new Dictionary<string, GeoCoordinate> { { "Warsaw", new GeoCoordinate(52.237049, 21.017532) }, { "Amsterdam", new GeoCoordinate(52.377956, 4.897070) }, { "Frankfurt", new GeoCoordinate(50.110924, 8.682127) }, { "London", new GeoCoordinate(51.509865, -0.118092) }, { "Madrid", new GeoCoordinate(40.416775, -3.703790) }, { "Paris", new GeoCoordinate(48.864716, 2.349014) } },
                "sa" => new Dictionary<string, GeoCoordinate> { { "Sao Paulo", new GeoCoordinate(-23.533773, -46.625290) } },
                "us" => new Dictionary<string, GeoCoordinate> { { "Ashburn", new GeoCoordinate(39.043757, -77.487442) },{ "Chicago", new GeoCoordinate(41.881832, -87.623177) }, { "Florida", new GeoCoordinate(27.994402, -81.760254) }, { "Dallas", new GeoCoordinate(32.779167, -96.808891) }, { "Miami", new GeoCoordinate(25.761681, -80.191788) }, { "Manassas", new GeoCoordinate(38.750660, -77.475143) }, { "New York", new GeoCoordinate(40.730610, -73.935242) }, { "Washington DC", new GeoCoordinate(38.907192, -77.036873) } },
                "usw" => new Dictionary<string, GeoCoordinate> { { "Los Angeles", new GeoCoordinate(34.052235, -118.243683) }, { "San Jose", new GeoCoordinate(37.335480, -121.893028) }, { "Seattle", new GeoCoordinate(47.608013, -122.335167) } },
                "kr" => new Dictionary<string, GeoCoordinate> { { "Seoul", new GeoCoordinate(37.532600, 127.024612) } },
                _ => new Dictionary<string, GeoCoordinate>()
            };
        }
    }
}
