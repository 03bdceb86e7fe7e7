/*
 * EF Core migration adding a nullable text Platform column to SingularEvents, and dropping it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    public partial class addPlatformSingularEvent : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and need no default.
            migrationBuilder.AddColumn<string>(
                name: "Platform",
                table: "SingularEvents",
                type: "text",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards any Platform values stored since Up ran.
            migrationBuilder.DropColumn(
                name: "Platform",
                table: "SingularEvents");
        }
    }
}
