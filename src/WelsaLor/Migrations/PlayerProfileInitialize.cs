/*
 * Adds six columns across two tables and removes them again on revert. Up gives PlayerAccounts
 * three non-null integer columns defaulting to 0 and gives AccountLoadouts three nullable text
 * columns. Down drops the same six columns. EF Core runs Up when migrating forward past this
 * migration and Down when rolling back below it, matching it to GameContext through the
 * attributes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using WelsaLor.Data;

#nullable disable

namespace WelsaLor.Migrations
{
    [DbContext(typeof(GameContext))]
    [Migration("20240214122111_PlayerProfileInitialize")]
    public partial class PlayerProfileInitialize : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 lets a non-null column be added to a table that already has rows,
            // since each existing row is filled with 0 instead of the add failing.
            migrationBuilder.AddColumn<int>(
                name: "SoloWins",
                table: "PlayerAccounts",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "TeamWins",
                table: "PlayerAccounts",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "TopArenaRank",
                table: "PlayerAccounts",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // These text columns are nullable with no default, so existing loadout rows hold null
            // until a value is written.
            migrationBuilder.AddColumn<string>(
                name: "FrameIconId",
                table: "AccountLoadouts",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NameColorId",
                table: "AccountLoadouts",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PortraitIconId",
                table: "AccountLoadouts",
                type: "text",
                nullable: true);
        }

        /// <summary>
        /// Dropping a column discards whatever values it holds, so rolling back loses any wins,
        /// ranks or icon choices stored since Up ran.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "SoloWins",
                table: "PlayerAccounts");

            migrationBuilder.DropColumn(
                name: "TeamWins",
                table: "PlayerAccounts");

            migrationBuilder.DropColumn(
                name: "TopArenaRank",
                table: "PlayerAccounts");

            migrationBuilder.DropColumn(
                name: "FrameIconId",
                table: "AccountLoadouts");

            migrationBuilder.DropColumn(
                name: "NameColorId",
                table: "AccountLoadouts");

            migrationBuilder.DropColumn(
                name: "PortraitIconId",
                table: "AccountLoadouts");
        }
    }
}
