/*
 * Adds a nullable text column LocalizationVersion to the GameVersion table when applied, and Down
 * removes it again on rollback.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230821071648_GameVersionLocalization")]
    public partial class GameVersionLocalization : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing GameVersion rows gain the column holding null.
            migrationBuilder.AddColumn<string>(
                name: "LocalizationVersion",
                table: "GameVersion",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column loses any stored LocalizationVersion values. It exactly undoes
            // Up.
            migrationBuilder.DropColumn(
                name: "LocalizationVersion",
                table: "GameVersion");
        }
    }
}
