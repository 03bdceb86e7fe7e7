/*
 * Adds four columns to the InboxMessage table for the model tied to GameContext, and Down drops
 * the same four, so rolling back discards whatever they hold.
 */
#nullable disable

using System;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231025131435_InboxWidening")]
    public partial class InboxWidening : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both string columns are nullable, so rows that already exist take NULL and no
            // default is needed.
            migrationBuilder.AddColumn<string>(
                name: "CreatedBy",
                table: "InboxMessage",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "LastModifiedBy",
                table: "InboxMessage",
                type: "text",
                nullable: true);

            // This column is non-nullable, so every existing row is filled with the given default:
            // midnight on 1 January of year 1, with an unspecified kind.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastModifiedUTC",
                table: "InboxMessage",
                type: "timestamp with time zone",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // text[] is a PostgreSQL array column; existing rows get NULL rather than an empty
            // array.
            migrationBuilder.AddColumn<string[]>(
                name: "Params",
                table: "InboxMessage",
                type: "text[]",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the columns in the same order they were added.
            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "InboxMessage");

            migrationBuilder.DropColumn(
                name: "LastModifiedBy",
                table: "InboxMessage");

            migrationBuilder.DropColumn(
                name: "LastModifiedUTC",
                table: "InboxMessage");

            migrationBuilder.DropColumn(
                name: "Params",
                table: "InboxMessage");
        }
    }
}
