/*
 * Schema migration for GameContext that adds a nullable ReadTimestamp column of PostgreSQL type
 * timestamp with time zone to BattlePassMessageReads, and drops it on rollback.
 */
using System;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231019070443_BattlePassReadMessage")]
    public partial class BattlePassReadMessage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table stay valid without a default and read as
            // null.
            migrationBuilder.AddColumn<DateTime>(
                name: "ReadTimestamp",
                table: "BattlePassMessageReads",
                type: "timestamp with time zone",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored timestamps, so reapplying Up leaves every
            // row null.
            migrationBuilder.DropColumn(
                name: "ReadTimestamp",
                table: "BattlePassMessageReads");
        }
    }
}
