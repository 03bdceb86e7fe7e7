/*
 * Adds a nullable uuid column UnityUserId to the CHSEventSummaries table with a non-unique index
 * on it, and Down undoes both steps in reverse order.
 */
using System;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230711085404_CHSUnityUserId")]
    public partial class CHSUnityUserId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get null and need no default value.
            migrationBuilder.AddColumn<Guid>(
                name: "UnityUserId",
                table: "CHSEventSummaries",
                type: "uuid",
                nullable: true);

            // The index is not unique, so many rows may share one UnityUserId.
            migrationBuilder.CreateIndex(
                name: "IX_CHSEventSummaries_UnityUserId",
                table: "CHSEventSummaries",
                column: "UnityUserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped first because it depends on the column.
            migrationBuilder.DropIndex(
                name: "IX_CHSEventSummaries_UnityUserId",
                table: "CHSEventSummaries");

            // Dropping the column discards any values stored in it.
            migrationBuilder.DropColumn(
                name: "UnityUserId",
                table: "CHSEventSummaries");
        }
    }
}
