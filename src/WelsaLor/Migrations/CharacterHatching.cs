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
        // The end date maps to timestamp with time zone, so Npgsql expects DateTime values of Utc
        // kind when writing. All four columns are non-nullable, so every row must supply each
        // value. One row per parent character slot; deleting the character deletes its rows.
        migrationBuilder.CreateTable(
            name: "CharacterHatchings",
            columns: table => new {
            ParentCharacterId = table.Column<int>(type: "integer", nullable: false),
            Slot = table.Column<int>(type: "integer", nullable: false),
            EndDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
            NewCharacterId = table.Column<int>(type: "integer", nullable: false),
        },
            constraints: table => {
            table.PrimaryKey("PK_CharacterHatchings", x => new { x.ParentCharacterId, x.Slot });
            table.ForeignKey(
                name: "FK_CharacterHatchings_Characters_ParentCharacterId",
                column: x => x.ParentCharacterId,
                principalTable: "Characters",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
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
