/*
 * Adds two nullable text columns, ItemId and Rarity, to the CharacterHatchings table, and Down
 * removes them again. Entity Framework Core calls Up when applying the migration and Down when
 * reverting it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace WelsaLor.Migrations
{
    public partial class CharacterHatchingRarity : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no value when the column appears.
            migrationBuilder.AddColumn<string>(
                name: "ItemId",
                table: "CharacterHatchings",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Rarity",
                table: "CharacterHatchings",
                type: "text",
                nullable: true);
        }
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards whatever values they hold.
            migrationBuilder.DropColumn(
                name: "ItemId",
                table: "CharacterHatchings");

            migrationBuilder.DropColumn(
                name: "Rarity",
                table: "CharacterHatchings");
        }
    }
}
