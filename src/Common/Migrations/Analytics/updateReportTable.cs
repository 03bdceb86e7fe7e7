using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Common.Migrations.Analytics;

[DbContext(typeof(Common.SingularContext.AnalyticsContext))]
[Migration("20231115104314_updateReportTable")]
public partial class updateReportTable : Migration
{
    /// <summary>
    /// Renames keep existing values: old iOS gross becomes iOS organic net, old Android gross
    /// becomes Android organic net. No values are converted.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.RenameColumn(
            name: "IosD30Gross",
            table: "UaMonetizationCampaignReports",
            newName: "IosD30OrganicNetRev");

        migrationBuilder.RenameColumn(
            name: "AndroidD30Gross",
            table: "UaMonetizationCampaignReports",
            newName: "AndroidD30OrganicNetRev");

        // Non-nullable with default 0 so existing rows get a value; in-app net revenue reads 0
        // until populated.
        migrationBuilder.AddColumn<decimal>(
            name: "AndroidD30IapNetRev",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "IosD30IapNetRev",
            table: "UaMonetizationCampaignReports",
            type: "numeric",
            nullable: false,
            defaultValue: 0m);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Down drops the in-app columns before renaming back, losing their data.
        migrationBuilder.DropColumn(
            name: "AndroidD30IapNetRev",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.DropColumn(
            name: "IosD30IapNetRev",
            table: "UaMonetizationCampaignReports");

        migrationBuilder.RenameColumn(
            name: "IosD30OrganicNetRev",
            table: "UaMonetizationCampaignReports",
            newName: "IosD30Gross");

        migrationBuilder.RenameColumn(
            name: "AndroidD30OrganicNetRev",
            table: "UaMonetizationCampaignReports",
            newName: "AndroidD30Gross");
    }
}
