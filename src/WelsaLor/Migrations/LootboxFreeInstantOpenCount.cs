/*
 * Adds a required integer InstantOpenCount column to the EarnedLootbox table through an Entity
 * Framework Core migration; Down removes it.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231114145650_LootboxFreeInstantOpenCount")]
    public partial class LootboxFreeInstantOpenCount : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for the new non-nullable column, so the default fills
            // them with 0.
            migrationBuilder.AddColumn<int>(
                name: "InstantOpenCount",
                table: "EarnedLootbox",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored counts; applying Up again restarts every row
            // at 0.
            migrationBuilder.DropColumn(
                name: "InstantOpenCount",
                table: "EarnedLootbox");
        }
    }
}
