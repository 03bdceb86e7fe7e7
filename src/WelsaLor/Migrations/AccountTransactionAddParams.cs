/*
 * Adds three optional text columns to the AccountTransaction table and removes them again on
 * rollback, as an Entity Framework Core migration bound to GameContext. Up and Down mirror each
 * other column for column, so reverting restores the earlier schema but discards any values stored
 * in those columns.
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
    [Migration("20231012101533_AccountTransactionAddParams")]
    public partial class AccountTransactionAddParams : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The columns are nullable and have no default, so existing rows get NULL and no
            // backfill of data is needed.
            migrationBuilder.AddColumn<string>(
                name: "Param1",
                table: "AccountTransaction",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Param2",
                table: "AccountTransaction",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Param3",
                table: "AccountTransaction",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column deletes its data, and a later Up recreates Param1 to Param3 with
            // every value NULL.
            migrationBuilder.DropColumn(
                name: "Param1",
                table: "AccountTransaction");

            migrationBuilder.DropColumn(
                name: "Param2",
                table: "AccountTransaction");

            migrationBuilder.DropColumn(
                name: "Param3",
                table: "AccountTransaction");
        }
    }
}
