/*
 * Moves the pre- and post-match weapon MMR integer columns from the PlayerSession table to
 * PlayerSessionWeapon, and Down moves them back. Each direction drops the old pair before adding
 * the new pair, so stored values are not copied across, and every existing row in the target table
 * gets 0.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231006091459_addMmrChangesPlayerSessionWeapon")]
    public partial class addMmrChangesPlayerSessionWeapon : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both drops run before the adds, so values held in PlayerSession are discarded once
            // these calls run.
            migrationBuilder.DropColumn(
                name: "PostMatchWeaponMMR",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "PreMatchWeaponMMR",
                table: "PlayerSession");

            // A non-nullable column needs a default so existing PlayerSessionWeapon rows can take
            // it; each row starts at 0.
            migrationBuilder.AddColumn<int>(
                name: "PostMatchWeaponMMR",
                table: "PlayerSessionWeapon",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "PreMatchWeaponMMR",
                table: "PlayerSessionWeapon",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up: the weapon-table columns are dropped, then recreated on PlayerSession
            // with 0 in every row.
            migrationBuilder.DropColumn(
                name: "PostMatchWeaponMMR",
                table: "PlayerSessionWeapon");

            migrationBuilder.DropColumn(
                name: "PreMatchWeaponMMR",
                table: "PlayerSessionWeapon");

            migrationBuilder.AddColumn<int>(
                name: "PostMatchWeaponMMR",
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
    }
}
