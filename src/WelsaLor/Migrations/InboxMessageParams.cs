/*
 * Adds three nullable text columns, Param1 to Param3, to the InboxMessage table when applied, and
 * Down removes the same three so the schema returns to its earlier shape.
 */
#nullable disable

using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231019111500_InboxMessageParams")]
    public partial class InboxMessageParams : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so rows already in InboxMessage get null in each new
            // column and the migration needs no backfill.
            migrationBuilder.AddColumn<string>(
                name: "Param1",
                table: "InboxMessage",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Param2",
                table: "InboxMessage",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Param3",
                table: "InboxMessage",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them, and applying Up again
            // brings the columns back empty.
            migrationBuilder.DropColumn(
                name: "Param1",
                table: "InboxMessage");

            migrationBuilder.DropColumn(
                name: "Param2",
                table: "InboxMessage");

            migrationBuilder.DropColumn(
                name: "Param3",
                table: "InboxMessage");
        }
    }
}
