/*
 * Schema migration that adds a required decimal column TimeDiffAfterLastUpdateMs to
 * TicketStateLogs on upgrade and removes it on rollback.
 */
#nullable disable

using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230904132147_AddTimeDiffAfterLastUpdateMs")]
    public partial class AddTimeDiffAfterLastUpdateMs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the default of 0 fills existing rows, and PostgreSQL
            // numeric keeps the decimal's fractional milliseconds without rounding.
            migrationBuilder.AddColumn<decimal>(
                name: "TimeDiffAfterLastUpdateMs",
                table: "TicketStateLogs",
                type: "numeric",
                nullable: false,
                defaultValue: 0m);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards all stored values, so reapplying Up afterwards restores only
            // zeros.
            migrationBuilder.DropColumn(
                name: "TimeDiffAfterLastUpdateMs",
                table: "TicketStateLogs");
        }
    }
}
