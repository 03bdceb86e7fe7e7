/*
 * Schema migration for the GameContext model that adds four non-nullable integer MMR columns to
 * the PlayerSession table: pre-match and post-match, each for character and weapon. Up adds them
 * and Down drops the same four, so applying and then reverting leaves the table's columns as
 * before.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231005144706_addMmrPrePostValuesPlayerSession")]
    public partial class addMmrPrePostValuesPlayerSession : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column needs a value for every row already in the table, so the
            // default of 0 fills them; older sessions therefore read as 0 rather than as a
            // recorded value.
            migrationBuilder.AddColumn<int>(
                name: "PostMatchCharacterMMR",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "PostMatchWeaponMMR",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "PreMatchCharacterMMR",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "PreMatchWeaponMMR",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards whatever was stored in them, and running Up again
            // brings them back filled with 0, not the old values.
            migrationBuilder.DropColumn(
                name: "PostMatchCharacterMMR",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "PostMatchWeaponMMR",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "PreMatchCharacterMMR",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "PreMatchWeaponMMR",
                table: "PlayerSession");
        }
    }
}
