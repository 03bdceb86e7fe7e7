/*
 * Supplies GameContext, which the DbContext attribute uses to tie this migration to that context.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20240319122340_BattlePassV2")]
    public partial class BattlePassV2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in BattlePass need no value and hold null until one is
            // written.
            migrationBuilder.AddColumn<string>(
                name: "CollectedPremiumTiers",
                table: "BattlePass",
                type: "text",
                nullable: true);

            // Non-nullable, so existing rows need a value when the column is added; the default of
            // 0 supplies it.
            migrationBuilder.AddColumn<int>(
                name: "PremiumFlag",
                table: "BattlePass",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting drops both columns that Up added, and any data stored in them is lost.
            migrationBuilder.DropColumn(
                name: "CollectedPremiumTiers",
                table: "BattlePass");

            migrationBuilder.DropColumn(
                name: "PremiumFlag",
                table: "BattlePass");
        }
    }
}
