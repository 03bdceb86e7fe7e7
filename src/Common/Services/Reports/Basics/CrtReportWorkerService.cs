/*
 * Builds a daily report of how many Crowns were spent in five spending categories and sends it
 * through VerkoClient. CreateReport acts only when IsReadyForNewReport sees the UTC clock at
 * 01:01. It then opens a scope and reads the previous UTC day's successful transactions of the
 * listed types from the read-only game context. It keeps each transaction's successful Crown
 * item-payment operations and sums them per category. The five type lists are shared by the query
 * filter and the per-category sums, so a transaction type is counted only if it is added to one of
 * them.
 */
using WelsaLor.Data;
using Common.Data;
using Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VerkoSdk;
using VerkoSdk.ApiModels;

namespace Common.Services.Reports.Basics
{
    public class CrtReportWorkerService
    {
        private readonly IConfiguration Configuration;
        private readonly IServiceScopeFactory ScopeFactory;
        private readonly ILogger<CrtReportWorkerService> Logger;
        private readonly VerkoClient VerkoClient;

        /// <summary>
        /// Each transaction type appears in only one of these five lists, so no Crown payment is
        /// summed into two categories; a type missing from every list is excluded by the query.
        /// </summary>
        private readonly List<EnumTransactionType> CharacterUpgradeTxTypes =
            new List<EnumTransactionType> { EnumTransactionType.CharacterLevelUp, EnumTransactionType.LearnNewTalent };

        private readonly List<EnumTransactionType> ShopPurchaseTxTypes =
            new List<EnumTransactionType>
        {
            EnumTransactionType.ShopPurchaseOffer,
            EnumTransactionType.ShopPurchaseCantinaBox,
            EnumTransactionType.ShopPurchaseCharacterToken,
            EnumTransactionType.ShopPurchaseTopUp,
            EnumTransactionType.ShopDataPurchase,
            EnumTransactionType.BuyDailyLoginEventPaidTier,
            EnumTransactionType.BundlePurchase,
            EnumTransactionType.StoreShardPurchase,
            EnumTransactionType.StoreDailyShopPurchase
        };

        private readonly List<EnumTransactionType> WeaponUpgradeTxTypes =
            new List<EnumTransactionType> { EnumTransactionType.WeaponUpgrade };

        private readonly List<EnumTransactionType> PremiumBPTxTypes =
            new List<EnumTransactionType> { EnumTransactionType.BuyBattlePassPaid };

        private readonly List<EnumTransactionType> BorrowChTxTypes =
            new List<EnumTransactionType> { EnumTransactionType.BorrowCharacter };

        public CrtReportWorkerService(
            IServiceScopeFactory scopeFactory,
            ILoggerFactory loggerFactory,
            IConfiguration config,
            VerkoClient verkoClient)
        {
            Configuration = config;
            ScopeFactory = scopeFactory;
            Logger = loggerFactory.CreateLogger<CrtReportWorkerService>();
            VerkoClient = verkoClient;
        }

        /// <summary>
        /// Returns true only during the single minute 01:01 UTC; at 01:00 the minute check fails
        /// and at 02:01 the hour check fails.
        /// </summary>
        private bool IsReadyForNewReport()
        {
            if (DateTime.UtcNow.Hour != 1)
            {
                return false;
            }

            if (DateTime.UtcNow.Minute != 1)
            {
                return false;
            }

            return true;
        }

        public async Task CreateReport(
            CancellationToken cancellationToken = default)
        {
            try
            {
                if (IsReadyForNewReport())
                {
                    using var scope = ScopeFactory.CreateAsyncScope();

                    var gameContextReadOnly = scope
                        .ServiceProvider
                        .GetRequiredService<GameContextReadOnly>();

                    var now = DateTime.UtcNow;
                    // The report covers the whole previous UTC day; for example, a run at 01:01 on
                    // day D reports on day D−1.
                    var date = DateOnly.FromDateTime(now.AddDays(-1));

                    Logger.LogInformation($"[CreateReport] [{date}] started");

                    var dateFrom = date.ToDateTime(
                        TimeOnly.MinValue,
                        DateTimeKind.Utc);

                    // TimeOnly.MaxValue is 23:59:59.9999999, so with the inclusive comparisons
                    // below the range spans the full day without reaching the next midnight.
                    var dateTo = date.ToDateTime(
                        TimeOnly.MaxValue,
                        DateTimeKind.Utc);

                    var availableTxTypes = CharacterUpgradeTxTypes
                        .Concat(WeaponUpgradeTxTypes)
                        .Concat(ShopPurchaseTxTypes)
                        .Concat(PremiumBPTxTypes)
                        .Concat(BorrowChTxTypes)
                        .ToList();

                    // The projection into TransactionInfoDto loads only operations that are
                    // successful item payments of "Crown", so other items and failed operations
                    // never reach the sums; the results are only read, not tracked.
                    var crtTransactions = await gameContextReadOnly.Transactions
                        .AsNoTracking()
                        .AsSplitQuery()
                        .Where(x =>
                            x.UtcCreated >= dateFrom &&
                            x.UtcCreated <= dateTo &&
                            x.Status == EnumTransactionStatus.Success &&
                            availableTxTypes.Contains(x.Type))
                        .Select(x => new TransactionInfoDto(
                            x.Type,
                            x.Operations.Where(x =>
                                x.Status == EnumOperationStatus.Success &&
                                x.Type == EnumOperationType.ItemPayment &&
                                x.Item == "Crown").ToList()))
                        .ToListAsync();

                    // Drops transactions that paid no Crowns, so the logged count covers only
                    // transactions with Crown spending.
                    crtTransactions = crtTransactions.Where(x => x.CrownPaymentOperations.Count > 0).ToList();
                    Logger.LogInformation($"[CreateReport] transactions found - {crtTransactions.Count}");

                    var crtReportDto = new CrtReportDto();
                    // Each total is stored as a string, and a category with no matching operations
                    // yields "0" because Sum over an empty sequence returns zero.
                    crtReportDto.date = date.ToString("yyyy-MM-dd");
                    crtReportDto.crowns_burnt_on_char_upgrades = crtTransactions
                        .Where(x => CharacterUpgradeTxTypes.Contains(x.TxType))
                        .SelectMany(x => x.CrownPaymentOperations)
                        .Sum(x => x.Value)
                        .ToString();

                    crtReportDto.crowns_burnt_on_weapon_upgrades = crtTransactions
                        .Where(x => WeaponUpgradeTxTypes.Contains(x.TxType))
                        .SelectMany(x => x.CrownPaymentOperations)
                        .Sum(x => x.Value)
                        .ToString();

                    crtReportDto.crowns_burnt_on_iaps = crtTransactions
                        .Where(x => ShopPurchaseTxTypes.Contains(x.TxType))
                        .SelectMany(x => x.CrownPaymentOperations)
                        .Sum(x => x.Value)
                        .ToString();

                    crtReportDto.crowns_burnt_on_premium_bp = crtTransactions
                        .Where(x => PremiumBPTxTypes.Contains(x.TxType))
                        .SelectMany(x => x.CrownPaymentOperations)
                        .Sum(x => x.Value)
                        .ToString();

                    crtReportDto.crowns_burnt_on_borrow_char = crtTransactions
                        .Where(x => BorrowChTxTypes.Contains(x.TxType))
                        .SelectMany(x => x.CrownPaymentOperations)
                        .Sum(x => x.Value)
                        .ToString();

                    // The DTO is sent only after all five totals are filled in.
                    await VerkoClient.SaveDailyCrtReportStats(crtReportDto);
                    // Waits 60 seconds so that when this returns the clock is past 01:01, and a
                    // call made right after returning cannot send a second report for the same
                    // day; a cancellation here throws and is handled by the catch below.
                    await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Any failure from the query, the send or a cancelled delay is logged and
                // swallowed, so the caller never sees an exception and this call makes no retry.
                Logger.LogError($"[CreateReport] Failed {ex}");
            }
        }

        /// <summary>
        /// Pairs a transaction's type with its filtered Crown payment operations so the category
        /// sums can group by type in memory without another database query.
        /// </summary>
        private record TransactionInfoDto(
            EnumTransactionType TxType,
            List<Operation> CrownPaymentOperations);
    }
}
