/*
 * Entity Framework Core migration for GameContext: applying it adds a nullable text column
 * GameDataVersion to the GameVersion table, and rolling it back removes that column again.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230918113534_GameDataVersionToBuildVersion")]
    public partial class GameDataVersionToBuildVersion : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing GameVersion rows get NULL here and need no
            // default value.
            migrationBuilder.AddColumn<string>(
                name: "GameDataVersion",
                table: "GameVersion",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it, and running Up again brings
            // the column back empty.
            migrationBuilder.DropColumn(
                name: "GameDataVersion",
                table: "GameVersion");
        }
    }
}
