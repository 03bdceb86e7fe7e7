/*
 * Removes the foreign key from AccountWeapons.WeaponId to Accounts.PlatformId, then the unique
 * constraint on PlatformId that it referenced. Down restores both in reverse order.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class RemoveAccountWeaponFK : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AccountWeapons_Accounts_WeaponId",
                table: "AccountWeapons");

            // This must run after the foreign key is dropped, because PostgreSQL won't drop a
            // unique constraint that a foreign key still depends on.
            migrationBuilder.DropUniqueConstraint(
                name: "PlayerPlatformId",
                table: "Accounts");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This is recreated first because the foreign key below needs PlatformId to be unique.
            migrationBuilder.AddUniqueConstraint(
                name: "PlayerPlatformId",
                table: "Accounts",
                column: "PlatformId");

            // Once restored, deleting an account also deletes every AccountWeapons row whose
            // WeaponId equals its PlatformId.
            migrationBuilder.AddForeignKey(
                name: "FK_AccountWeapons_Accounts_WeaponId",
                table: "AccountWeapons",
                column: "WeaponId",
                principalTable: "Accounts",
                principalColumn: "PlatformId",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
