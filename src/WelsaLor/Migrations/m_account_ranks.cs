/*
 * Entity Framework Core migration that adds four non-nullable integer rank columns to the
 * PlayerAccounts table and removes them again on rollback. Up runs when the migration is applied,
 * and Down undoes exactly the columns Up created.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class m_account_ranks : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is NOT NULL, the default of 0 fills every existing row so the add
            // succeeds on a populated table.
            migrationBuilder.AddColumn<int>(
                name: "FFAModeWins_Rank",
                table: "PlayerAccounts",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // The name string must match the one passed to DropColumn in Down, or rollback fails.
            migrationBuilder.AddColumn<int>(
                name: "OnevOneMode_Wins_Rank",
                table: "PlayerAccounts",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "TDNModeWins_Rank",
                table: "PlayerAccounts",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "TotalKills_Rank",
                table: "PlayerAccounts",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards any rank values stored in it; reapplying Up resets them
            // to 0.
            migrationBuilder.DropColumn(
                name: "FFAModeWins_Rank",
                table: "PlayerAccounts");

            migrationBuilder.DropColumn(
                name: "OnevOneMode_Wins_Rank",
                table: "PlayerAccounts");

            migrationBuilder.DropColumn(
                name: "TDNModeWins_Rank",
                table: "PlayerAccounts");

            migrationBuilder.DropColumn(
                name: "TotalKills_Rank",
                table: "PlayerAccounts");
        }
    }
}
