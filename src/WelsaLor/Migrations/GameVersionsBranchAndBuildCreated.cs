/*
 * Adds two nullable columns to the GameVersion table, text Branch and time-zone-aware
 * BuildCreated, and Down drops both to restore the prior schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(WelsaLor.Data.GameContext))]
    [Migration("20231016160536_GameVersionsBranchAndBuildCreated")]
    public partial class GameVersionsBranchAndBuildCreated : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing GameVersion rows stay valid without a default value.
            migrationBuilder.AddColumn<string>(
                name: "Branch",
                table: "GameVersion",
                type: "text",
                nullable: true);

            // Also nullable, since rows that existed before this migration have no build time to
            // fill in.
            migrationBuilder.AddColumn<DateTime>(
                name: "BuildCreated",
                table: "GameVersion",
                type: "timestamp with time zone",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any values already stored in these columns.
            migrationBuilder.DropColumn(
                name: "Branch",
                table: "GameVersion");

            migrationBuilder.DropColumn(
                name: "BuildCreated",
                table: "GameVersion");
        }
    }
}
