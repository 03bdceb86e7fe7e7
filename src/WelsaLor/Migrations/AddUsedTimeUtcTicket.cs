/*
 * Entity Framework Core migration for GameContext that adds a required UsedTimeUtc timestamp
 * column to the MatchmakerTickets table, and drops it again when rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using WelsaLor.Data;

#nullable disable

namespace WelsaLor.Migrations
{
    [DbContext(typeof(GameContext))]
    [Migration("20230811172714_AddUsedTimeUtcTicket")]
    public partial class AddUsedTimeUtcTicket : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is not nullable, rows already in the table get this fixed
            // default, which is given as UTC to match the time-zone-aware PostgreSQL column type.
            migrationBuilder.AddColumn<DateTime>(
                name: "UsedTimeUtc",
                table: "MatchmakerTickets",
                type: "timestamp with time zone",
                nullable: false,
                defaultValue: new DateTime(1999, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every stored UsedTimeUtc value, and running Up again refills
            // the column with the default only.
            migrationBuilder.DropColumn(
                name: "UsedTimeUtc",
                table: "MatchmakerTickets");
        }
    }
}
