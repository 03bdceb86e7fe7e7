/*
 * Schema migration for the game database: applying it removes one column from the player accounts
 * table, and reverting it adds that column back.
 */
#nullable disable

using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20240131105753_RemoveUnityUserId")]
    public partial class RemoveUnityUserId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every value stored in it.
            migrationBuilder.DropColumn(
                name: "UnityUserID",
                table: "PlayerAccounts");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restored as nullable text so existing rows can accept it; they get null, not their
            // former values.
            migrationBuilder.AddColumn<string>(
                name: "UnityUserID",
                table: "PlayerAccounts",
                type: "text",
                nullable: true);
        }
    }
}
