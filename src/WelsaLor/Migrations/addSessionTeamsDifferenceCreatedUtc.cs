/*
 * Adds a required creation timestamp column to the SessionsTeamsDifference table, and Down removes
 * it, so the two methods must stay mirror images.
 */
using System;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230908150407_addSessionTeamsDifferenceCreatedUtc")]
    public partial class addSessionTeamsDifferenceCreatedUtc : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so rows already in the table get this fixed UTC default,
            // whose Utc kind fits the time-zone-aware column type.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedUtc",
                table: "SessionsTeamsDifference",
                type: "timestamp with time zone",
                nullable: false,
                defaultValue: new DateTime(1999, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored creation time.
            migrationBuilder.DropColumn(
                name: "CreatedUtc",
                table: "SessionsTeamsDifference");
        }
    }
}
