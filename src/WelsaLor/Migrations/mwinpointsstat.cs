/*
 * Up adds a required numeric WinsPoints column to the PlayerStat and PlayerCharacterStat tables,
 * and Down drops both columns again.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace WelsaLor.Migrations
{
    public partial class mwinpointsstat : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 fills rows that already exist, so a non-null column can be added to
            // a table that holds data.
            migrationBuilder.AddColumn<decimal>(
                name: "WinsPoints",
                table: "PlayerStat",
                type: "numeric",
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<decimal>(
                name: "WinsPoints",
                table: "PlayerCharacterStat",
                type: "numeric",
                nullable: false,
                defaultValue: 0m);
        }
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards the stored values, and running Up again restores only
            // zeros.
            migrationBuilder.DropColumn(
                name: "WinsPoints",
                table: "PlayerStat");

            migrationBuilder.DropColumn(
                name: "WinsPoints",
                table: "PlayerCharacterStat");
        }
    }
}
