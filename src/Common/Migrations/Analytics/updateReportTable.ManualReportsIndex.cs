/*
 * Adds an index on the reportDate column of ManualReports for the AnalyticsContext database, and
 * drops it again on rollback.
 */
using Common.SingularContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20231115104314_updateReportTable")]
    public partial class updateReportTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The index name must match the one given to DropIndex in Down, or rollback will not
            // find it.
            migrationBuilder.CreateIndex(
                name: "IX_ManualReports_reportDate",
                table: "ManualReports",
                column: "reportDate");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes only Up's index and leaves the ManualReports table and its data in place.
            migrationBuilder.DropIndex(
                name: "IX_ManualReports_reportDate",
                table: "ManualReports");
        }
    }
}
