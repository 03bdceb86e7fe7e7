using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace WelsaLor.Migrations
{
    [DbContext(typeof(GameContext))]
    [Migration("20231120161543_RemoveAccountWeaponFK")]
    public partial class RemoveAccountWeaponFK : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AccountWeapons_PlayerAccounts_AccountId",
                table: "AccountWeapons");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddForeignKey(
                name: "FK_AccountWeapons_PlayerAccounts_AccountId",
                table: "AccountWeapons",
                column: "AccountId",
                principalTable: "PlayerAccounts",
                principalColumn: "AccountId",
                onUpdate: ReferentialAction.NoAction,
                onDelete: ReferentialAction.NoAction);
        }
    }
}
