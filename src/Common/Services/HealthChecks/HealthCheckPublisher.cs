/*
 * Logs an error for each unhealthy entry whenever a published health report's overall status is
 * not Healthy.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;

namespace Common.Services.HealthChecks;

public class HealthCheckPublisher : IHealthCheckPublisher
{
    private readonly ILogger<HealthCheckPublisher> logger;

    public HealthCheckPublisher(ILogger<HealthCheckPublisher> logger)
    {
        this.logger = logger;
    }

    public async Task PublishAsync(HealthReport report, CancellationToken cancellationToken)
    {
        // Degraded counts as not Healthy here, so degraded entries are logged as errors too.
        if (report.Status != HealthStatus.Healthy)
        {
            foreach (var e in report.Entries)
            {
                if (e.Value.Status != HealthStatus.Healthy)
                {
                    // If an entry has no exception, the message ends right after the colon.
                    logger.LogError($"HealthCheck error on {e.Key} service: {e.Value.Exception}");
                }
            }
        }
    }
}
