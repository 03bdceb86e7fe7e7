/*
 * Chooses the game data and localization versions for the Cantina API by overriding SetupVersions
 * from GameDataService. It tries three sources in order: the X-Version request header matched
 * against compiled versions, then the stored CantinaApi worker state for the configured
 * API_VERSION, and finally the highest Version among GameVersions rows with that API_VERSION. Each
 * successful step sets both versions and returns at once; a miss in either of the first two logs
 * an error before falling through.
 */
using Common.Data;
using Common.Repositories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using WelsaLor.Services;
using Microsoft.AspNetCore.Http;

namespace Common.Dto.GameData.GameDataVersioning;

public class CantinaApiGameData : GameDataService
{
    public CantinaApiGameData(WelsaLor.Data.GameContext gameContext, GameDataContext gameDataContext, 
        GameDataRepository gameDataRepo, ILoggerFactory loggerFactory, IConfiguration configuration, IConnectionMultiplexer connectionMultiplexer)
        : base(gameContext, gameDataContext, gameDataRepo, configuration, loggerFactory.CreateLogger<CantinaApiGameData>(), connectionMultiplexer, EnumWorkerName.CantinaApi)
    {
    }
    
    protected override void SetupVersions()
    {
        // first try to use version from Request header
        if (new HttpContextAccessor().HttpContext.Request.Headers.TryGetValue("X-Version", out var version) && !string.IsNullOrEmpty(version))
        {
            // special case check for API version build
            var nextVersionState = GameDataRepository.CompiledVersionsQuery(gameContext, version);
            // A header version with no compiled entry logs an error and falls through to the
            // worker state lookup.
            if (nextVersionState != null)
            {
                GameDataVersion = nextVersionState.GameDataVersion;
                LocalizationVersion = nextVersionState.LocalizationVersion;

                return;
            }
            
            logger.LogError($"SetupVersions doesn't contain build of version {version}");
        }

        var apiVersion = configuration.GetValue<string>("API_VERSION");
        
        // first try to use state for build
        var workersState = GameDataRepository.CompiledWorkerStateQuery(gameContext, EnumWorkerName.CantinaApi.ToString(), apiVersion);
        if (workersState != null)
        {
            GameDataVersion = workersState.GameDataVersion;
            LocalizationVersion = workersState.LocalizationVersion;

            return;
        }
        
        // latest build
        logger.LogError($"SetupVersions doesn't contain workerState {EnumWorkerName.CantinaApi}");
        var gameVersions = gameContext.GameVersions.Where(x => x.ApiVersion == apiVersion);
        // Rows are loaded with ToList before MaxBy, so Version parsing runs in memory and compares
        // numerically per component: 1.10.0 ranks above 1.9.0, although it sorts lower as a
        // string.
        var gameVersion = gameVersions
            .Select(x => new
            {
                Version = x.Version,
                GameDataVersion = x.GameDataVersion,
                LocalizationVersion = x.LocalizationVersion
            })
            .ToList()
            .MaxBy(x => new Version(x.Version));

        // With no rows for this API_VERSION, MaxBy yields null and both versions end up null.
        GameDataVersion = gameVersion?.GameDataVersion;
        LocalizationVersion = gameVersion?.LocalizationVersion;
    }
}
