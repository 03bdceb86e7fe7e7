/*
 * Chooses the game data and localization versions for whichever worker is named at construction.
 * Unlike the Cantina variant, it has no request header step. SetupVersions first uses the stored
 * worker state for that worker name and the configured API_VERSION. If there is none, it logs an
 * error and takes the highest Version among GameVersions rows for that API_VERSION.
 */
using Common.Data;
using Common.Repositories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using WelsaLor.Services;

namespace Common.Dto.GameData.GameDataVersioning;

public class DefaultServiceGameData : GameDataService
{
    /// <summary>
    /// The worker name is a constructor argument, so one class serves several workers; the base
    /// receives it, and SetupVersions reads it back as workerName.
    /// </summary>
    public DefaultServiceGameData(WelsaLor.Data.GameContext gameContext, GameDataContext gameDataContext, 
        GameDataRepository gameDataRepo, ILoggerFactory loggerFactory, IConfiguration configuration, IConnectionMultiplexer connectionMultiplexer, EnumWorkerName workerName)
        : base(gameContext, gameDataContext, gameDataRepo, configuration, loggerFactory.CreateLogger<DefaultServiceGameData>(), connectionMultiplexer, workerName)
    {
    }
    
    protected override void SetupVersions()
    {
        var apiVersion = configuration.GetValue<string>("API_VERSION");
        
        var workersState = GameDataRepository.CompiledWorkerStateQuery(gameContext, workerName.ToString(), apiVersion);
        if (workersState != null)
        {
            GameDataVersion = workersState.GameDataVersion;
            LocalizationVersion = workersState.LocalizationVersion;

            return;
        }
        
        // latest build
        logger.LogError($"SetupVersions doesn't contain workerState {workerName}");
        // Fallback takes the highest Version for this API_VERSION; with no rows, gameVersion is
        // null and the versions stay unset.
        var gameVersions = gameContext.GameVersions.Where(x => x.ApiVersion == apiVersion);
        // Parsing happens after ToList, so Versions compare numerically in memory; for example
        // 2.0.10 beats 2.0.9.
        var gameVersion = gameVersions
            .Select(x => new
            {
                Version = x.Version,
                GameDataVersion = x.GameDataVersion,
                LocalizationVersion = x.LocalizationVersion
            })
            .ToList()
            .MaxBy(x => new Version(x.Version));
        
        GameDataVersion = gameVersion?.GameDataVersion;
        LocalizationVersion = gameVersion?.LocalizationVersion;
    }
}
