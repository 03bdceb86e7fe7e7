/*
 * Runs the report pipeline as a hosted service. Three loops ask for new network, daily
 * monetization and campaign reports, and two more poll the network report service for report
 * status and downloads. ExecuteAsync starts all five under one linked token and, when any of them
 * stops, cancels the rest and starts a new set until the host stops. StartAsync stores the host
 * token that OnStopping and two of the loops use, and hooks the lifetime events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Services.Reports.Singular;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Common.Singular.Workers;

public class SingularReportWorker : BackgroundService {
  private readonly ILogger<SingularReportWorker> Logger;
  private readonly IConfiguration Configuration;
  private readonly IHostApplicationLifetime AppLifetime;
  private readonly IServiceScopeFactory ScopeFactory;
  private readonly NetworkDataReportService NetworkDataReportService;
  private readonly MonetizationDailyOverviewReportService MonetizationDailyOverviewReportService;
  private readonly MonetizationCampaignReportService MonetizationCampaignReportService;

  /// <summary>
  /// Set in StartAsync; until then it is the default token, which never cancels.
  /// </summary>
  private CancellationToken CancellationToken { get; set; }

  public SingularReportWorker(IServiceScopeFactory scopeFactory, ILoggerFactory loggerFactory,
      IHostApplicationLifetime appLifetime, IConfiguration configuration, NetworkDataReportService networkDataReportService,
      MonetizationDailyOverviewReportService monetizationDailyOverviewReportService,
      MonetizationCampaignReportService monetizationCampaignReportService)
  {
    Configuration = configuration;
    Logger = loggerFactory.CreateLogger<SingularReportWorker>();
    AppLifetime = appLifetime;
    ScopeFactory = scopeFactory;
    NetworkDataReportService = networkDataReportService;
    MonetizationDailyOverviewReportService = monetizationDailyOverviewReportService;
    MonetizationCampaignReportService = monetizationCampaignReportService;
  }

  private void OnStopping() {
    Logger.LogInformation("OnStopping has been called.");
    // Runs on the ApplicationStopping callback and blocks it until the base StopAsync has
    // cancelled ExecuteAsync and waited for it or for the stored token.
    Task.WaitAll(base.StopAsync(CancellationToken));
  }

  private void OnStopped() {
    Logger.LogInformation("OnStopped has been called.");
  }

  public override async Task StartAsync(CancellationToken cancellationToken) {
    CancellationToken = cancellationToken;
    // Registered before base.StartAsync starts ExecuteAsync, so the callbacks cover the whole run.
    AppLifetime.ApplicationStopping.Register(OnStopping);
    AppLifetime.ApplicationStopped.Register(OnStopped);
    await base.StartAsync(cancellationToken);

    Logger.LogInformation("Started");
  }

  protected override async Task ExecuteAsync(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      try {
        // Linked to the host token, so both host shutdown and the local Cancel below stop this
        // round's loops; it is disposed at the end of each round.
        using var loopCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var createNetworkDataReportTask = CreateNetworkDataReportsLoop(loopCts.Token);
        var createMonetizationDailyOverviewReportTask = CreateMonetizationDailyOverviewReportLoop(loopCts.Token);
        var createMonetizationCampaignReportTask = CreateMonetizationCampaignReportLoop(loopCts.Token);

        var checkReportsStatusTask = CheckReportsStatusLoop(loopCts.Token);
        var downloadReportsTask = DownloadReportsLoop(loopCts.Token);

        // Returns as soon as any loop ends or faults. The remaining loops are then cancelled and
        // awaited before the outer loop starts a fresh set, and a fault in the finished task is
        // rethrown here so that it is logged.
        var finishedTask = await Task.WhenAny(createNetworkDataReportTask, createMonetizationDailyOverviewReportTask,
            createMonetizationCampaignReportTask, checkReportsStatusTask, downloadReportsTask);
        loopCts.Cancel();
        await Task.WhenAll(createNetworkDataReportTask, createMonetizationDailyOverviewReportTask,
            createMonetizationCampaignReportTask, checkReportsStatusTask, downloadReportsTask)
            .ContinueWith(_ => { }, TaskScheduler.Default);
        await finishedTask;
      }
      catch (TaskCanceledException e) {
        // Reached when a cancelled delay or service call ends the finished loop; the while
        // condition then exits if the host token was the cause, or else starts a new round.
        Logger.LogWarning($"[Execute] task was canceled\nIsCancellationRequested - {e.CancellationToken.IsCancellationRequested} EX - {e.Message}");
      }
      catch (Exception e) {
        // Any other fault, for example from a CreateReport call, is logged and a new round starts
        // at once, with no pause between rounds.
        Logger.LogError($"[Execute] {e}");
      }
    }
  }

  public async Task CreateNetworkDataReportsLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      await NetworkDataReportService.CreateReport(cancellationToken);
      // The wait starts only after CreateReport returns, so a report request that takes 10 seconds
      // gives a cycle of about 70 seconds.
      await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
    }
  }

  public async Task CreateMonetizationDailyOverviewReportLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      await MonetizationDailyOverviewReportService.CreateReport(cancellationToken);
      await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
    }
  }

  public async Task CreateMonetizationCampaignReportLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      await MonetizationCampaignReportService.CreateReport(cancellationToken);
      await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
    }
  }

  public async Task CheckReportsStatusLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      // Status checks and downloads run on their own 30-second schedule, separate from the three
      // creation loops.
      await NetworkDataReportService.CheckReportsStatus(CancellationToken);
      await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
    }
  }

  public async Task DownloadReportsLoop(CancellationToken cancellationToken) {
    while (!cancellationToken.IsCancellationRequested) {
      await NetworkDataReportService.DownloadReports(CancellationToken);
      await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
    }
  }
}
