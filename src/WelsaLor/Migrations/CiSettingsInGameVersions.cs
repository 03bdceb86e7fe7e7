/*
 * An Entity Framework Core migration that adds a nullable text column, CiSettings, to the
 * GameVersion table in Up and drops it in Down.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231106170848_CiSettingsInGameVersions")]
    public partial class CiSettingsInGameVersions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing GameVersion rows need no default value and read
            // back null after the upgrade.
            migrationBuilder.AddColumn<string>(
                name: "CiSettings",
                table: "GameVersion",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any values already stored in the column.
            migrationBuilder.DropColumn(
                name: "CiSettings",
                table: "GameVersion");
        }
    }
}
