/*
 * Extends WorkerStates with four required text columns and adds two PostgreSQL covering indexes,
 * then undoes both in reverse order on rollback. Up adds the columns before creating the
 * WorkerStates index because that index includes three of them. Down drops the indexes before the
 * columns.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
namespace WelsaLor.Migrations
{
    using System;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Data;

    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20240318105842_WorkerStatesUpdateForSplit")]
    public partial class WorkerStatesUpdateForSplit : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each new column is NOT NULL with an empty-string default, so rows that already exist
            // receive "" and satisfy the constraint when the column is added.
            migrationBuilder.AddColumn<string>(
                name: "ApiVersion",
                table: "WorkerStates",
                type: "text",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "ConfigJson",
                table: "WorkerStates",
                type: "text",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "GameDataVersion",
                table: "WorkerStates",
                type: "text",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "LocalizationVersion",
                table: "WorkerStates",
                type: "text",
                nullable: false,
                defaultValue: "");

            // The Npgsql IndexInclude annotation becomes a PostgreSQL INCLUDE clause. It keys the
            // index on WorkerName and stores the three version columns as non-key payload, so a
            // lookup by worker name can read them from the index alone.
            migrationBuilder.CreateIndex(
                name: "IX_WorkerStates_WorkerName",
                table: "WorkerStates",
                column: "WorkerName")
                .Annotation("Npgsql:IndexInclude",  new[] { "ApiVersion","GameDataVersion","LocalizationVersion"});

            // Same covering pattern on GameVersion: keyed by Version, carrying GameDataVersion and
            // LocalizationVersion.
            migrationBuilder.CreateIndex(
                name: "IX_GameVersion_Version",
                table: "GameVersion",
                column: "Version")
                .Annotation("Npgsql:IndexInclude",  new[] { "GameDataVersion","LocalizationVersion" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes are removed first, reversing Up, because the WorkerStates index includes
            // columns dropped below.
            migrationBuilder.DropIndex("IX_WorkerStates_WorkerName", "WorkerStates");
            migrationBuilder.DropIndex("IX_GameVersion_Version", "GameVersion");
            
            migrationBuilder.DropColumn(
                name: "ApiVersion",
                table: "WorkerStates");

            migrationBuilder.DropColumn(
                name: "ConfigJson",
                table: "WorkerStates");

            migrationBuilder.DropColumn(
                name: "GameDataVersion",
                table: "WorkerStates");


            migrationBuilder.DropColumn(
                name: "LocalizationVersion",
                table: "WorkerStates");
        }
    }
}
