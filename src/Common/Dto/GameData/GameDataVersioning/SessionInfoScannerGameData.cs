/*
 * Game data service for the SessionInfoScanner worker. Its SetupVersions does nothing, so the
 * versions have to be assigned from outside. The new GameDataVersion and LocalizationVersion
 * properties hide the base ones. Each setter stores the value locally, copies it to the base
 * property and marks it initialized. Each getter logs an error when it is read before any
 * assignment, yet still returns the stored value, which is null by default.
 */
using Common.Data;
using Common.Repositories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using WelsaLor.Services;

namespace Common.Dto.GameData.GameDataVersioning;

public class SessionInfoScannerGameData : GameDataService
{
    private bool isInitializedLocalization;
    private bool isInitializedGameData;

    private string gameDataVersion;
    /// <summary>
    /// This hides the base property rather than overriding it, so code that holds a GameDataService
    /// reference reads the base property directly and bypasses the initialization check.
    /// </summary>
    public new string GameDataVersion
    {
        get
        {
            if (!isInitializedGameData)
            {
                logger.LogError("SessionInfoScannerGameData accessing uninitialized GameDataVersion in worker");
            }

            return gameDataVersion;
        }
        set
        {
            gameDataVersion = value;
            base.GameDataVersion = value;
            isInitializedGameData = true;
        }
    }
    
    private string localizationVersion;
    public new string LocalizationVersion
    {
        get
        {
            if (!isInitializedLocalization)
            {
                logger.LogError("SessionInfoScannerGameData accessing uninitialized LocalizationVersion in worker");
            }

            return localizationVersion;
        }
        set
        {
            localizationVersion = value;
            base.LocalizationVersion = value;
            isInitializedLocalization = true;
        }
    }
    
    public SessionInfoScannerGameData(WelsaLor.Data.GameContext gameContext, GameDataContext gameDataContext, 
        GameDataRepository gameDataRepo, ILoggerFactory loggerFactory, IConfiguration configuration, IConnectionMultiplexer connectionMultiplexer)
        : base(gameContext, gameDataContext, gameDataRepo, configuration, loggerFactory.CreateLogger<SessionInfoScannerGameData>(), connectionMultiplexer, EnumWorkerName.SessionInfoScanner)
    {
    }
    
    /// <summary>
    /// Leaves both versions unset; they must be assigned through the hiding properties above before
    /// they are read.
    /// </summary>
    protected override void SetupVersions()
    {
    }
}
