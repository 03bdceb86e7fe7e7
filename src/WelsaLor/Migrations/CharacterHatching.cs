#region
using System;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#endregion

#nullable disable

namespace WelsaLor.Migrations;

[DbContext(typeof(GameContext))]
[Migration("20240221100647_CharacterHatching")]
public partial class CharacterHatching : Migration {
    protected override void Up(MigrationBuilder migrationBuilder) {
        // The begin timestamp maps to timestamp with time zone, so Npgsql expects DateTime values
        // of Utc kind when writing. All four columns are non-nullable, so every row must supply
        // each value.
        migrationBuilder.CreateTable(
            name: "CharacterHatchings",
            columns: table => new {
            HatchingCount = table.Column<int>(type: "integer", nullable: false),
            HatchingEventDuration = table.Column<int>(type: "integer", nullable: false),
            HatchingEventBeginTimestamp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
            HatchingState = table.Column<int>(type: "integer", nullable: false),
        });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder) {
        // Reverting drops the whole table, so all stored hatching progress is lost, not just the
        // schema.
        migrationBuilder.DropTable(
            name: "CharacterHatchings");
    }
}
