/*
 * Runs one report service as a hosted service, creating a report and then waiting 30 seconds until
 * the host stops; StartAsync stores the host token for OnStopping and hooks the lifetime events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Services.Reports.Basics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Common.Workers.Reports.Basics;

public class CrtReportWorker : BackgroundService {
  private readonly IConfiguration Configuration;
  private readonly IHostApplicationLifetime AppLifetime;
  private readonly ILogger<CrtReportWorker> Logger;
  private readonly CrtReportWorkerService CrtReportWorkerService;

  private CancellationToken CancellationToken { get; set; }

  public CrtReportWorker(ILoggerFactory loggerFactory, IHostApplicationLifetime appLifetime, 
      IConfiguration config, CrtReportWorkerService crtReportWorkerService) {
    Configuration = config;
    Logger = loggerFactory.CreateLogger<CrtReportWorker>();
    AppLifetime = appLifetime;
    CrtReportWorkerService = crtReportWorkerService;
  }

  private void OnStopping() {
    Logger.LogInformation("OnStopping has been called.");
    // Blocks the stopping callback until the base StopAsync has cancelled ExecuteAsync and it has
    // ended.
    Task.WaitAll(base.StopAsync(CancellationToken));
  }

  private void OnStopped() {
    Logger.LogInformation("OnStopped has been called.");
  }

  public override async Task StartAsync(CancellationToken cancellationToken) {
    CancellationToken = cancellationToken;
    AppLifetime.ApplicationStopping.Register(OnStopping);
    AppLifetime.ApplicationStopped.Register(OnStopped);
    await base.StartAsync(cancellationToken);
    Logger.LogInformation("Started");
  }

  protected override async Task ExecuteAsync(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      try {
        await CrtReportWorkerService.CreateReport(cancellationToken);
        // The wait takes no token, so a stop request is seen only after up to 30 seconds; if
        // CreateReport throws, this wait is skipped and the next attempt follows at once.
        await Task.Delay(TimeSpan.FromSeconds(30));
      }
      catch (TaskCanceledException e) {
        // The cancellation is logged, and the while condition then decides whether to retry or
        // exit.
        Logger.LogWarning($"[Execute] task was canceled\nIsCancellationRequested - {e.CancellationToken.IsCancellationRequested} EX - {e.Message}");
      }
      catch (Exception e) {
        Logger.LogError($"[Execute] {e}");
      }
    }
  }
}
