/*
 * Runs five report services as a hosted service: play count by user age, Web3 retention, Web3
 * activity, retention and retention by campaign. Each runs in its own loop that creates a report
 * and waits 30 seconds. ExecuteAsync starts them under one linked token and restarts all five
 * whenever any one ends, until the host stops. StartAsync records the host token that OnStopping
 * uses and hooks the lifetime events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Services.Reports.Basics;
using Common.Services.Reports.Singular;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Common.Workers.Reports.Basics;

public class BasicReportsWorker : BackgroundService {
  private readonly IConfiguration Configuration;
  private readonly IHostApplicationLifetime AppLifetime;
  private readonly ILogger<BasicReportsWorker> Logger;
  private readonly PlayCountByUserAgeReportService PlayCountByUserAgeReportService;
  private readonly RetentionReportService RetentionReportService;
  private readonly RetentionByCampaignReportService RetentionByCampaignReportService;
  private readonly Web3RetentionReportService Web3RetentionReportService;
  private readonly Web3ActivityReportService Web3ActivityReportService;
  /// <summary>
  /// Holds the default token until StartAsync assigns it, and is then passed to the base StopAsync
  /// when the application is stopping.
  /// </summary>
  private CancellationToken CancellationToken { get; set; }

  public BasicReportsWorker(IServiceScopeFactory scopeFactory, ILoggerFactory loggerFactory, IHostApplicationLifetime appLifetime, 
      IConfiguration config, PlayCountByUserAgeReportService playCountByUserAgeReportService, RetentionReportService retentionReportService,
      Web3RetentionReportService web3RetentionReportService,
      Web3ActivityReportService web3ActivityReportService,
      RetentionByCampaignReportService retentionByCampaignReportService) {
    Configuration = config;
    Logger = loggerFactory.CreateLogger<BasicReportsWorker>();
    AppLifetime = appLifetime;
    PlayCountByUserAgeReportService = playCountByUserAgeReportService;
    RetentionReportService = retentionReportService;
    Web3RetentionReportService = web3RetentionReportService;
    Web3ActivityReportService = web3ActivityReportService;
    RetentionByCampaignReportService = retentionByCampaignReportService;
  }

  private void OnStopping() {
    Logger.LogInformation("OnStopping has been called.");
    // Blocks the ApplicationStopping callback until the base StopAsync has cancelled ExecuteAsync
    // and it has finished, or until the stored token fires.
    Task.WaitAll(base.StopAsync(CancellationToken));
  }

  private void OnStopped() {
    Logger.LogInformation("OnStopped has been called.");
  }

  public override async Task StartAsync(CancellationToken cancellationToken) {
    CancellationToken = cancellationToken;
    // Hooked before base.StartAsync, so both are registered before ExecuteAsync begins.
    AppLifetime.ApplicationStopping.Register(OnStopping);
    AppLifetime.ApplicationStopped.Register(OnStopped);
    await base.StartAsync(cancellationToken);

    Logger.LogInformation("Started");
  }

  protected override async Task ExecuteAsync(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      try {
        // One source per round: cancelling it stops only this round's five loops, and host
        // shutdown reaches them through the link.
        using var loopCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var createPlayCountByUserAgeReportTask = CreatePlayCountByUserAgeReportLoop(loopCts.Token);
        var createWeb3RetentionReportTask = CreateWeb3RetentionReportLoop(loopCts.Token);
        var createWeb3ActivityReportTask = CreateWeb3ActivityReportLoop(loopCts.Token);
        var createRetentionReportTask = CreateRetentionReportLoop(loopCts.Token);
        var createRetentionByCampaignReportTask = CreateRetentionReportByCampaignLoop(loopCts.Token);

        // When the first loop finishes, the others are cancelled and awaited before the outer loop
        // starts five new ones, and any fault is rethrown here.
        await Task.WhenAny(createPlayCountByUserAgeReportTask, createWeb3RetentionReportTask, createWeb3ActivityReportTask, 
            createRetentionReportTask, createRetentionByCampaignReportTask);
        loopCts.Cancel();
        // Unlike SingularReportWorker, this wait is not wrapped, so a fault in any of the five
        // loops surfaces here and goes to the catch blocks below.
        await Task.WhenAll(createPlayCountByUserAgeReportTask, createWeb3RetentionReportTask, createWeb3ActivityReportTask, 
            createRetentionReportTask, createRetentionByCampaignReportTask);
      }
      catch (TaskCanceledException e) {
        // Logged only as a warning; if the host token was cancelled, the while condition then ends
        // the method.
        Logger.LogWarning($"[Execute] task was canceled\nIsCancellationRequested - {e.CancellationToken.IsCancellationRequested} EX - {e.Message}");
      }
      catch (Exception e) {
        // Other faults are logged and a fresh round of five loops starts at once.
        Logger.LogError($"[Execute] {e}");
      }
    }
  }

  public async Task CreatePlayCountByUserAgeReportLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      await PlayCountByUserAgeReportService.CreateReport(cancellationToken);
      // This delay takes no token, so after a cancel the loop sits out the rest of its 30 seconds
      // before the while condition ends it, and the WhenAll above can wait that long.
      await Task.Delay(TimeSpan.FromSeconds(30));
    }
  }

  public async Task CreateWeb3RetentionReportLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      await Web3RetentionReportService.CreateReport(cancellationToken);
      await Task.Delay(TimeSpan.FromSeconds(30));
    }
  }

  public async Task CreateWeb3ActivityReportLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      await Web3ActivityReportService.CreateReport(cancellationToken);
      await Task.Delay(TimeSpan.FromSeconds(30));
    }
  }

  public async Task CreateRetentionReportLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      // Same shape as the loops above: the wait begins after CreateReport returns, so each cycle
      // is 30 seconds plus the report time.
      await RetentionReportService.CreateReport(cancellationToken);
      await Task.Delay(TimeSpan.FromSeconds(30));
    }
  }

  public async Task CreateRetentionReportByCampaignLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      await RetentionByCampaignReportService.CreateReport(cancellationToken);
      await Task.Delay(TimeSpan.FromSeconds(30));
    }
  }
}
