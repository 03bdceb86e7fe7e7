/*
 * Adds four non-unique indexes on tables keyed by AccountId when the migration is applied, and
 * drops the same four by name when it is rolled back, so Down restores the schema Up changed.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20240124132600_IndexesAdded")]
    public partial class IndexesAdded : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The descending array matches columns by position, so AccountId is ascending and
            // UtcDate descending, which orders each account's rows newest first within the index.
            migrationBuilder.CreateIndex(
                name: "homescreenimpression_accountid_idx",
                table: "HomeScreenImpression",
                columns: new[] { "AccountId", "UtcDate" },
                descending: new[] { false, true });

            // With AccountId as the leading column, this composite index can also serve lookups on
            // AccountId alone.
            migrationBuilder.CreateIndex(
                name: "IX_AccountMilestones_AccountId_Milestone",
                table: "AccountMilestones",
                columns: new[] { "AccountId", "Milestone" });

            migrationBuilder.CreateIndex(
                name: "IX_AccountBans_AccountId",
                table: "AccountBans",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_AccountArenas_AccountId_EventId",
                table: "AccountArenas",
                columns: new[] { "AccountId", "EventId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each index is dropped by the exact name Up gave it, so renaming one in Up alone
            // would make this rollback fail.
            migrationBuilder.DropIndex(
                name: "homescreenimpression_accountid_idx",
                table: "HomeScreenImpression");

            migrationBuilder.DropIndex(
                name: "IX_AccountMilestones_AccountId_Milestone",
                table: "AccountMilestones");

            migrationBuilder.DropIndex(
                name: "IX_AccountBans_AccountId",
                table: "AccountBans");

            migrationBuilder.DropIndex(
                name: "IX_AccountArenas_AccountId_EventId",
                table: "AccountArenas");
        }
    }
}
