/*
 * Adds two non-nullable integer columns to the WorkerStates table for GameContext, and Down
 * removes the same two columns. Applying Up and then Down leaves the schema as it was before.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231127155917_WorkerTimesManagement")]
    public partial class WorkerTimesManagement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 0 here, since a non-nullable column needs a value when it is
            // added.
            migrationBuilder.AddColumn<int>(
                name: "ServiceMaxProcessTimeSecs",
                table: "WorkerStates",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Rows already in the table also receive the default of 0 for this column.
            migrationBuilder.AddColumn<int>(
                name: "ServiceSleepTimeSecs",
                table: "WorkerStates",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so reapplying Up refills every row
            // with 0.
            migrationBuilder.DropColumn(
                name: "ServiceMaxProcessTimeSecs",
                table: "WorkerStates");

            migrationBuilder.DropColumn(
                name: "ServiceSleepTimeSecs",
                table: "WorkerStates");
        }
    }
}
