/*
 * Entity Framework Core migration that adds an optional play time column to the cr_missions table
 * and removes it again on rollback.
 */
using System;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelsaLor.Migrations;

/// <inheritdoc />
[DbContext(typeof(GameContext))]
[Migration("20240117150150_BattlePassDailyMissions")]
public partial class BattlePassDailyMissions : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing mission rows stay valid with no value set; the TimeSpan is stored
        // as an interval.
        migrationBuilder.AddColumn<TimeSpan>(
            name: "play_time",
            table: "cr_missions",
            type: "interval",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards every stored play time value.
        migrationBuilder.DropColumn(
            name: "play_time",
            table: "cr_missions");
    }
}
