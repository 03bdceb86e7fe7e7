/*
 * Moves arena instances from pointing at a separate ArenaScheduledInstances table to pointing
 * straight at an arena through an integer ArenaKey column tied to Arenas.Key. Up drops the old
 * foreign key, table, index and column, then adds ArenaKey with two composite indexes and a
 * cascading foreign key. Down undoes these steps in the opposite order and recreates the
 * scheduled-instances table and its links. Constraints are dropped before the objects they depend
 * on and added only after their column and principal table exist.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(WelsaLor.Data.GameContext))]
    [Migration("20240429104052_Arena_2_0")]
    public partial class Arena_2_0 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This constraint references the table dropped next, so it has to be removed first or
            // that drop would be rejected.
            migrationBuilder.DropForeignKey(
                name: "FK_ArenaInstances_ArenaScheduledInstances_ArenaScheduledInsta~",
                table: "ArenaInstances");

            // The rows of this table are discarded here, and nothing copies them into the new
            // column.
            migrationBuilder.DropTable(
                name: "ArenaScheduledInstances");

            // The index sits on the column removed next, so it is dropped first.
            migrationBuilder.DropIndex(
                name: "IX_ArenaInstances_ArenaScheduledInstanceId",
                table: "ArenaInstances");

            migrationBuilder.DropColumn(
                name: "ArenaScheduledInstanceId",
                table: "ArenaInstances");

            // The column is non-nullable, so every existing row gets 0. The foreign key added at
            // the end then needs an Arenas row with that key for each of these rows.
            migrationBuilder.AddColumn<int>(
                name: "ArenaKey",
                table: "ArenaInstances",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // With the arena key first, queries can narrow to one arena and then range over end
            // times.
            migrationBuilder.CreateIndex(
                name: "IX_ArenaInstances_ArenaKey_EndTime",
                table: "ArenaInstances",
                columns: new[] { "ArenaKey", "EndTime" });

            // This index adds start time between the arena key and end time, for filtering on both
            // ends of an interval within one arena.
            migrationBuilder.CreateIndex(
                name: "IX_ArenaInstances_ArenaKey_StartTime_EndTime",
                table: "ArenaInstances",
                columns: new[] { "ArenaKey", "StartTime", "EndTime" });

            // This is added last, after the column exists. Deleting an arena row also deletes its
            // instances.
            migrationBuilder.AddForeignKey(
                name: "FK_ArenaInstances_Arenas_ArenaKey",
                table: "ArenaInstances",
                column: "ArenaKey",
                principalTable: "Arenas",
                principalColumn: "Key",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down starts with this constraint because it depends on the ArenaKey column removed
            // below.
            migrationBuilder.DropForeignKey(
                name: "FK_ArenaInstances_Arenas_ArenaKey",
                table: "ArenaInstances");

            migrationBuilder.DropIndex(
                name: "IX_ArenaInstances_ArenaKey_EndTime",
                table: "ArenaInstances");

            migrationBuilder.DropIndex(
                name: "IX_ArenaInstances_ArenaKey_StartTime_EndTime",
                table: "ArenaInstances");

            migrationBuilder.DropColumn(
                name: "ArenaKey",
                table: "ArenaInstances");

            // Existing rows get the default given here, since the column is non-nullable.
            migrationBuilder.AddColumn<Guid>(
                name: "ArenaScheduledInstanceId",
                table: "ArenaInstances",
                type: "uuid",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // The table comes back with its former columns but no rows.
            migrationBuilder.CreateTable(
                name: "ArenaScheduledInstances",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Key = table.Column<int>(type: "integer", nullable: false),
                    StartTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ArenaScheduledInstances", x => x.Id);
                    // Deleting an arena cascades to its scheduled instances.
                    table.ForeignKey(
                        name: "FK_ArenaScheduledInstances_Arenas_Key",
                        column: x => x.Key,
                        principalTable: "Arenas",
                        principalColumn: "Key",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index is rebuilt on the column restored above.
            migrationBuilder.CreateIndex(
                name: "IX_ArenaInstances_ArenaScheduledInstanceId",
                table: "ArenaInstances",
                column: "ArenaScheduledInstanceId");

            migrationBuilder.CreateIndex(
                name: "IX_ArenaScheduledInstances_Key",
                table: "ArenaScheduledInstances",
                column: "Key");

            // This is added last, once both the referencing column and the principal table exist
            // again.
            migrationBuilder.AddForeignKey(
                name: "FK_ArenaInstances_ArenaScheduledInstances_ArenaScheduledInsta~",
                table: "ArenaInstances",
                column: "ArenaScheduledInstanceId",
                principalTable: "ArenaScheduledInstances",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
