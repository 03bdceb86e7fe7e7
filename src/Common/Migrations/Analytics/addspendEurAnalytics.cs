/*
 * Migration adding a required numeric SpendEUR column to UaMonetizationReports, reversed by
 * dropping it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Common.Migrations.Analytics;

using AnalyticsContext = Common.SingularContext.AnalyticsContext;

public partial class addspendEurAnalytics : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The zero default fills existing rows, so the non-null column can be added.
        migrationBuilder.AddColumn<decimal>("SpendEUR", "UaMonetizationReports", "numeric", nullable: false,
            defaultValue: decimal.Zero);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards any stored spend values.
        migrationBuilder.DropColumn(
            "SpendEUR",
            "UaMonetizationReports");
    }
}
