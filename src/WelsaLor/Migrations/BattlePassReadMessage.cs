/*
 * Adds a non-nullable boolean RewardMessageSent column to the BattlePass table when the migration
 * is applied, and drops it when the migration is rolled back.
 */
#nullable disable

using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231019070443_BattlePassReadMessage")]
    public partial class BattlePassReadMessage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get false from the default, which lets the NOT NULL column be added to
            // a populated table.
            migrationBuilder.AddColumn<bool>(
                name: "RewardMessageSent",
                table: "BattlePass",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards the stored flags, so applying Up again resets every row
            // to false.
            migrationBuilder.DropColumn(
                name: "RewardMessageSent",
                table: "BattlePass");
        }
    }
}
