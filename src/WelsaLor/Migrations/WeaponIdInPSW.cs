/*
 * Adds a required bigint Weapon column to the PlayerSessionWeapon table when the migration is
 * applied, and removes it when rolled back.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class WeaponIdInPSW : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the default of 0 fills the rows that already exist.
            migrationBuilder.AddColumn<long>(
                name: "Weapon",
                table: "PlayerSessionWeapon",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every stored Weapon value, and applying Up again brings back
            // only zeros.
            migrationBuilder.DropColumn(
                name: "Weapon",
                table: "PlayerSessionWeapon");
        }
    }
}
