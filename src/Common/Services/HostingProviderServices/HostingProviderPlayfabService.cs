/*
 * Wraps PlayFab as a hosting provider by logging in with a configured title and custom ID,
 * requesting multiplayer servers for standby rooms, and mapping Photon region codes to PlayFab
 * hosting region names and coordinates. Init performs the first login, and ActivateStandbyRoom
 * relies on that login. When PlayFab reports an expired entity token, ActivateStandbyRoom triggers
 * a forced re-login. The login expiry time is the only mutable state shared between these calls,
 * while the region lookups and standby list are fixed tables that make no PlayFab call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Dto;
using Common.Dto.Matchmaker;
using GeoCoordinatePortable;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using WelsaLor.Services;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.MultiplayerModels;

namespace Common.Services.HostingProviderServices
{
    
    public class HostingProviderPlayfabService : IHostingProviderService
    {
        private readonly string titleId;

        private readonly string customId;

        private readonly IConfiguration configuration;

        private readonly ILogger<HostingProviderPlayfabService> logger;

        /// <summary>
        /// Starts at DateTime's default value, so the first Login call sees the token as expired
        /// and logs in.
        /// </summary>
        private DateTime tokenExpiredTime;

        public HostingProviderPlayfabService(IConfiguration configuration, ILoggerFactory loggerFactory)
        {
            this.configuration = configuration;
            this.titleId = configuration.GetValue<string>("HostingProviderPlayfabService:TitleId");
            this.customId = configuration.GetValue<string>("HostingProviderPlayfabService:CustomId");
            this.logger = loggerFactory.CreateLogger<HostingProviderPlayfabService>();
        }

        public async Task Init()
        {
            await Login(false);
        }

        /// <summary>
        /// Logs in only when the stored expiry has passed or isForceLogin is set. On a PlayFab
        /// error or an exception it logs and returns without updating the expiry, so the next call
        /// tries again.
        /// </summary>
        private async Task Login(bool isForceLogin)
        {
            try
            {
                if(DateTime.UtcNow > tokenExpiredTime || isForceLogin)
                {
                    logger.LogInformation("Login to playfab called");
                    // Sets the title ID on the SDK-wide static settings that the static PlayFab
                    // API calls use.
                    PlayFabSettings.staticSettings.TitleId = titleId;
                    PlayFabResult<LoginResult> response = await PlayFabClientAPI.LoginWithCustomIDAsync(new LoginWithCustomIDRequest
                    {
                        CustomId = customId,
                        CreateAccount = true
                    });
                    if(null != response.Error)
                    {
                        var errorMessage = response.Error.GenerateErrorReport();
                        logger.LogError($"Failed to login to playfab: {errorMessage}");
                        return;
                    }
                    // Until UtcNow passes this stored expiry, Login(false) sends no request.
                    tokenExpiredTime = response.Result.EntityToken.TokenExpiration.Value;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Failed to login to playfab - " + e.Message);
            }
        }
        
        /// <summary>
        /// Requests a server for the room's build alias in its hosting region, under a fresh
        /// session GUID. It returns a session naming the server, the Photon region derived from the
        /// hosting region, and PlayFab as provider. It returns null on any PlayFab error or
        /// exception.
        /// </summary>
        public async Task<HostedPhotonSession> ActivateStandbyRoom(ActivateStandbyRoomDto standByRoomModel)
        {
            try
            {
            PlayFabResult<RequestMultiplayerServerResponse> requestResult =
                await PlayFabMultiplayerAPI.RequestMultiplayerServerAsync(new RequestMultiplayerServerRequest()
                {
                    BuildAliasParams = new BuildAliasParams()
                    {
                        AliasId = standByRoomModel.GameVersion.Alias
                    },
                    SessionId = Guid.NewGuid().ToString(),
                    PreferredRegions = new List<string>() { standByRoomModel.HostingRegion }
                });
            
            if(requestResult.Error != null)
            {
                var errorMessage = requestResult.Error.GenerateErrorReport();
                // An expired token forces a login so that later requests can succeed, but this
                // request still returns null and is not retried here.
                if (errorMessage.ToLower().Contains("entitytokenexpired"))
                {
                    await Login(true);
                }
                // A region with no free hosts is logged only as a warning, and every other error
                // is logged as an error; both paths return null.
                if(errorMessage.ToLower().Contains("nohostsavailableinregion"))
                {
                    logger.LogWarning("RequestMultiplayerServerAsync failed: " + errorMessage);
                }else
                {
                    logger.LogError("RequestMultiplayerServerAsync failed: " + errorMessage);
                }
                
                return null;
            }

            return new HostedPhotonSession(requestResult.Result.ServerId, MatchmakingUtilService.GetPhotonRegionByHostRegion(standByRoomModel.HostingRegion), standByRoomModel.HostingRegion, EnumHostingProvider.Playfab);
            
            }
            catch (Exception e)
            {
                logger.LogError("Activate room failed - " + e.Message);
                return null;
            }
        }

        #region Matchmaking

        /// <summary>
        /// Maps a Photon region code to an ordered list of PlayFab hosting regions. Several codes
        /// share a list, for example "jp" and "kr" get the same two regions as "asia", and an
        /// unknown code gets an empty list.
        /// </summary>
        public List<string> GetPreferredHostingRegions(string photonRegion)
        {
            switch (photonRegion)
            {
                case "asia":
                case "jp":
                case "kr":
                    return new List<string>{"SoutheastAsia", "AustraliaEast"};
                case "eu":
                    return new List<string>{"WestEurope", "NorthEurope"};
                case "sa":
                case "us":
                    return new List<string>{"EastUs"};
                case "usw":
                    return new List<string>{"WestUs"};
                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// For every code, the keys match the list that GetPreferredHostingRegions returns, each
        /// paired with a latitude and longitude.
        /// </summary>
        public Dictionary<string, GeoCoordinate> GetPreferredHostingRegionsCoordinatesByPhotonRegion(string photonRegion)
        {
            switch (photonRegion)
            {
                case "asia":
                case "jp":
                case "kr":
                    return new Dictionary<string, GeoCoordinate>{
                        {"SoutheastAsia", new GeoCoordinate(1.290270, 103.851959)}, //singapore
                        {"AustraliaEast", new GeoCoordinate(-33.8651430, 151.209900)} }; //Australia
                case "eu":
                    return new Dictionary<string, GeoCoordinate>{
                        {"WestEurope", new GeoCoordinate(52.377956, 4.897070)},
                        {"NorthEurope", new GeoCoordinate(53.350140, -6.266155)} };
                case "usw":
                    return new Dictionary<string, GeoCoordinate>{
                        {"WestUs", new GeoCoordinate(37.773972, -122.431297)} };
                case "sa":
                case "us":
                    return new Dictionary<string, GeoCoordinate>{
                        {"EastUs", new GeoCoordinate(37.541290, -77.434769)} };
                default:
                    return new Dictionary<string, GeoCoordinate>();
            }
        }
        #endregion

        #region Stand by

        /// <summary>
        /// Returns the same six hosting regions for any game version.
        /// </summary>
        public async Task<List<string>> GetAvailableStandbyLocations(Data.Entities.GameVersion gameVersion)
        {
            return new List<string>
            {
                "WestEurope",
                "NorthEurope",
                "WestUs",
                "EastUs",
                "SoutheastAsia",
                "AustraliaEast"
            };
        }
        #endregion
    }
}
