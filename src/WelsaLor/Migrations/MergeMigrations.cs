/*
 * Adds a nullable text column EventUUID to the SingularEvents table when applied and drops it on
 * rollback, as an Entity Framework Core migration tied to GameContext.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using WelsaLor.Data;

#nullable disable

namespace WelsaLor.Migrations
{
    [DbContext(typeof(GameContext))]
    [Migration("20240422132122_MergeMigrations")]
    public partial class MergeMigrations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing SingularEvents rows need no default value when the column is
            // added.
            migrationBuilder.AddColumn<string>(
                name: "EventUUID",
                table: "SingularEvents",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up, and any values stored in EventUUID are lost.
            migrationBuilder.DropColumn(
                name: "EventUUID",
                table: "SingularEvents");
        }
    }
}
