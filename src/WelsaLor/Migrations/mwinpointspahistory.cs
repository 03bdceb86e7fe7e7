/*
 * Adds GamesCount, SessionsCount and WinsPoints to the PlayerAccountHistory table in Up and drops
 * the same three in Down, so the two methods mirror each other.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    public partial class mwinpointspahistory : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each new column is non-null, so rows that already exist are filled with 0; without a
            // default they could not take a NOT NULL column.
            migrationBuilder.AddColumn<int>(
                name: "GamesCount",
                table: "PlayerAccountHistory",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "SessionsCount",
                table: "PlayerAccountHistory",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // The default 0m fills the numeric column for rows that already exist.
            migrationBuilder.AddColumn<decimal>(
                name: "WinsPoints",
                table: "PlayerAccountHistory",
                type: "numeric",
                nullable: false,
                defaultValue: 0m);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored values, and running Up again restores them only as
            // zeros.
            migrationBuilder.DropColumn(
                name: "GamesCount",
                table: "PlayerAccountHistory");

            migrationBuilder.DropColumn(
                name: "SessionsCount",
                table: "PlayerAccountHistory");

            migrationBuilder.DropColumn(
                name: "WinsPoints",
                table: "PlayerAccountHistory");
        }
    }
}
