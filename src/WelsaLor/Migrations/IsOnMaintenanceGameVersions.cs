/*
 * Adds a non-nullable boolean IsOnMaintenance column to the GameVersion table, and Down drops it
 * again, so the two methods mirror each other.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231108103558_IsOnMaintenanceGameVersions")]
    public partial class IsOnMaintenanceGameVersions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value because the column is non-nullable, so they all start as
            // false.
            migrationBuilder.AddColumn<bool>(
                name: "IsOnMaintenance",
                table: "GameVersion",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored flags, and running Up again resets every row
            // to false.
            migrationBuilder.DropColumn(
                name: "IsOnMaintenance",
                table: "GameVersion");
        }
    }
}
