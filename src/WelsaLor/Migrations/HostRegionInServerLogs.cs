/*
 * Adds a nullable text column HostRegion to the UnityServerConnectionLog table through an Entity
 * Framework Core migration tied to GameContext, and Down drops it again.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230718083100_HostRegionInServerLogs")]
    public partial class HostRegionInServerLogs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column needs no default, so existing rows simply get NULL.
            migrationBuilder.AddColumn<string>(
                name: "HostRegion",
                table: "UnityServerConnectionLog",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes any HostRegion values already stored.
            migrationBuilder.DropColumn(
                name: "HostRegion",
                table: "UnityServerConnectionLog");
        }
    }
}
