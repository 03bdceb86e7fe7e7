/*
 * EF Core schema migration that renames the session-level MMR column and adds a per-weapon MMR
 * change column; Down undoes both steps in reverse order.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230706140022_MMRStats")]
    public partial class MMRStats : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename keeps the stored values, so existing sessions carry their old MMR figures
            // under the new column name.
            migrationBuilder.RenameColumn(
                name: "MMR",
                table: "PlayerSession",
                newName: "CharacterMMRChange");

            // Non-nullable with default 0, so rows that already exist get a valid value.
            migrationBuilder.AddColumn<int>(
                name: "MMRChange",
                table: "PlayerSessionWeapon",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any per-weapon values are lost when this column is dropped.
            migrationBuilder.DropColumn(
                name: "MMRChange",
                table: "PlayerSessionWeapon");

            // Restores the original name, keeping the column's data.
            migrationBuilder.RenameColumn(
                name: "CharacterMMRChange",
                table: "PlayerSession",
                newName: "MMR");
        }
    }
}
