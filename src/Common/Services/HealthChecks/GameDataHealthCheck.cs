/*
 * Reports health by fetching three fixed game-data tables through the game-data service. It
 * returns Unhealthy when the response carries an error, when the table count differs from the
 * requested key count, when any table value is empty, or when anything throws, and Healthy
 * otherwise. Each failure path logs its reason before returning.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Abstraction.Services;
using Microsoft.Extensions.Logging;

namespace Common.Services.HealthChecks
{
    public class GameDataHealthCheck : IHealthCheck
    {
        private readonly IGameDataService gameDataService;
        private readonly ILogger<GameDataHealthCheck> logger;

        public GameDataHealthCheck(IGameDataService gameDataService, ILogger<GameDataHealthCheck> logger)
        {
            this.gameDataService = gameDataService;
            this.logger = logger;
        }

        public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = new CancellationToken())
        {
            try
            {
                // The length of this key list is also the table count the response must match
                // below, so adding a key here raises that expected count.
                var keys = new[] { "Announcements", "Shop", "Localization" };
                var gameDatasResponse = await this.gameDataService.GetGameDatas(keys);
                if (gameDatasResponse.IsError())
                {
                    logger.LogError($"GameDataHealthCheck got an error: {gameDatasResponse.ErrorCode}");
                    return HealthCheckResult.Unhealthy();
                }

                // Example: requesting three keys and getting back two tables fails here, even if
                // both returned tables are non-empty.
                if (gameDatasResponse.Tables.Count != keys.Length)
                {
                    logger.LogError($"GameDataHealthCheck some tables were dropped, either data got corrupted or health check not updated");
                    return HealthCheckResult.Unhealthy();
                }

                if (gameDatasResponse.Tables.Any(x => x.Value.Length == 0))
                {
                    // Joins the names of every empty table with commas, so the log lists all of
                    // them rather than only the first.
                    logger.LogError($"GameDataHealthCheck for this tables value was zero: {String.Join(',',gameDatasResponse.Tables.Where(x => x.Value.Length == 0).Select(x => x.Name))}");
                    return HealthCheckResult.Unhealthy();
                }

                return HealthCheckResult.Healthy();

            }
            catch (Exception e)
            {
                logger.LogError($"GameDataHealthCheck got an exception: {e}");
                return HealthCheckResult.Unhealthy();
            }
        }
    }
}
