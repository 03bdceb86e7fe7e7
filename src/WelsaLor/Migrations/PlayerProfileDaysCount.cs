/*
 * An Entity Framework Core migration, tied to GameContext, that adds a required integer DaysPlayed
 * column to PlayerAccounts in Up and removes it in Down.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <summary>
    /// Количество днейЮ за которое игрок зашёл
    /// </summary>
    [DbContext(typeof(GameContext))]
    [Migration("20240216132803_PlayerProfileDaysCount")]
    public partial class PlayerProfileDaysCount : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 fills the column for rows that already exist, which a non-nullable
            // column needs.
            migrationBuilder.AddColumn<int>(
                name: "DaysPlayed",
                table: "PlayerAccounts",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so running Up again starts every
            // account at 0.
            migrationBuilder.DropColumn(
                name: "DaysPlayed",
                table: "PlayerAccounts");
        }
    }
}
