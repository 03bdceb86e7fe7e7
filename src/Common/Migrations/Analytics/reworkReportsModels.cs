/*
 * Reshapes two analytics report tables through an Entity Framework Core migration. Up removes
 * metric columns from UaMonetizationDailyOverviewReports and UaMonetizationCampaignReports, then
 * renames six of the remaining campaign columns. Down reverses those renames and recreates the
 * removed columns. The DbContext attribute ties the migration to AnalyticsContext, and EF Core
 * records the id in the Migration attribute in its history table and sorts by it when choosing
 * which migrations to apply or revert. Up and Down mirror each other in schema only, because
 * dropped values are not carried back.
 */
using Common.SingularContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Common.Migrations.Analytics;

/// <inheritdoc />
[DbContext(typeof(AnalyticsContext))]
[Migration("20231114124210_reworkReportsModels")]
public partial class reworkReportsModels : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Drops five columns from the daily overview table. DropColumn deletes the column together
        // with every row's stored value, so the data is gone once Up has run and Down can only
        // recreate these columns with default values.
        migrationBuilder.DropColumn(
            name: "CPI",
            table: "UaMonetizationDailyOverviewReports");

        migrationBuilder.DropColumn(
            name: "ROASToDate",
            table: "UaMonetizationDailyOverviewReports");

        migrationBuilder.DropColumn(
            name: "TotalNetRevenue",
            table: "UaMonetizationDailyOverviewReports");

        migrationBuilder.DropColumn(
            name: "UAARPU",
            table: "UaMonetizationDailyOverviewReports");

        migrationBuilder.DropColumn(
            name: "eCPI",
            table: "UaMonetizationDailyOverviewReports");

        // Sixteen campaign columns are dropped from here through IosD30OrganicRev: the eleven with
        // the Android prefix come first, then the five with the Ios prefix.
        migrationBuilder.DropColumn(
            name: "AndroidARPU",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidActualD30AdRev",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidActualD30Gross",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidCPI",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidD30OrganicRev",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidD30ROAS",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidD30UARev",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidD30eROAS",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidInstalls",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidROASTd",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "AndroidUANetRevenue",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "IosARPU",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "IosActualD30AdRev",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "IosActualD30Gross",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "IosCPI",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "IosD30OrganicRev",
            table: "UaMonetizationCampaignReports");

        // A rename keeps the column's existing values and type and changes only its name. For
        // example, a row holding 120 in IosInstalls reads 120 from IosD30AdRev after Up, because
        // both names refer to the same stored column.
        migrationBuilder.RenameColumn(
            name: "IosUANetRevenue",
            table: "UaMonetizationCampaignReports",
            newName: "IosPaidInstalls");

        migrationBuilder.RenameColumn(
            name: "IosROASTd",
            table: "UaMonetizationCampaignReports",
            newName: "IosD30Gross");

        migrationBuilder.RenameColumn(
            name: "IosInstalls",
            table: "UaMonetizationCampaignReports",
            newName: "IosD30AdRev");

        // These three renames move columns from Ios names to Android names. AndroidPaidInstalls,
        // AndroidD30Gross and AndroidD30AdRev therefore start out holding the values that were
        // stored in IosD30eROAS, IosD30UARev and IosD30ROAS.
        migrationBuilder.RenameColumn(
            name: "IosD30eROAS",
            table: "UaMonetizationCampaignReports",
            newName: "AndroidPaidInstalls");

        migrationBuilder.RenameColumn(
            name: "IosD30UARev",
            table: "UaMonetizationCampaignReports",
            newName: "AndroidD30Gross");

        migrationBuilder.RenameColumn(
            name: "IosD30ROAS",
            table: "UaMonetizationCampaignReports",
            newName: "AndroidD30AdRev");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Down first restores the six original names, with one RenameColumn for each rename in Up
        // and its name and newName swapped. Each value moved by Up returns to the name it had
        // before, for example AndroidPaidInstalls back to IosD30eROAS.
        migrationBuilder.RenameColumn(
            name: "IosPaidInstalls",
            table: "UaMonetizationCampaignReports",
            newName: "IosUANetRevenue");

        migrationBuilder.RenameColumn(
            name: "IosD30Gross",
            table: "UaMonetizationCampaignReports",
            newName: "IosROASTd");

        migrationBuilder.RenameColumn(
            name: "IosD30AdRev",
            table: "UaMonetizationCampaignReports",
            newName: "IosInstalls");

        migrationBuilder.RenameColumn(
            name: "AndroidPaidInstalls",
            table: "UaMonetizationCampaignReports",
            newName: "IosD30eROAS");

        migrationBuilder.RenameColumn(
            name: "AndroidD30Gross",
            table: "UaMonetizationCampaignReports",
            newName: "IosD30UARev");

        migrationBuilder.RenameColumn(
            name: "AndroidD30AdRev",
            table: "UaMonetizationCampaignReports",
            newName: "IosD30ROAS");
        // Recreates the five daily overview columns dropped by Up as non-nullable numeric columns.
        // The 0m default fills every existing row, since a NOT NULL column cannot be added to a
        // populated table without one. After Down these columns therefore read 0 rather than their
        // former values.
        migrationBuilder.AddColumn<decimal>(
            name: "CPI",
            table: "UaMonetizationDailyOverviewReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "ROASToDate",
            table: "UaMonetizationDailyOverviewReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "TotalNetRevenue",
            table: "UaMonetizationDailyOverviewReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "UAARPU",
            table: "UaMonetizationDailyOverviewReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "eCPI",
            table: "UaMonetizationDailyOverviewReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        // The sixteen campaign columns come back the same way: numeric, non-nullable and defaulted
        // to 0. AndroidInstalls, for instance, reads 0 for each existing row after Down.
        migrationBuilder.AddColumn<decimal>(
            name: "AndroidARPU",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidActualD30AdRev",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidActualD30Gross",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidCPI",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidD30OrganicRev",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidD30ROAS",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidD30UARev",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidD30eROAS",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidInstalls",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidROASTd",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "AndroidUANetRevenue",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        // The five Ios columns complete the set dropped in Up. With them added, Down leaves the
        // campaign table with the column names it had before Up, though every recreated column
        // holds 0.
        migrationBuilder.AddColumn<decimal>(
            name: "IosARPU",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "IosActualD30AdRev",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "IosActualD30Gross",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "IosCPI",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "IosD30OrganicRev",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);
    }
}
