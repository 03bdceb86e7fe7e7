/*
 * Extends per-session game statistics in a PostgreSQL database through an Entity Framework Core
 * migration. Up adds six non-null columns to PlayerSessionWeapon, seven to PlayerSession and one
 * nullable text column to GameSession. It then creates the GameSessionTeams table, which is linked
 * to GameSession and indexed on that link. Down undoes every step, dropping the table first and
 * then each added column, so rolling back discards any data stored in them.
 */
#nullable disable
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230623084521_EndGameStatsRework")]
    public partial class EndGameStatsRework : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each column added to an existing table here is non-null with a default, so rows
            // already stored get false or zero instead of breaking the NOT NULL constraint; older
            // sessions therefore read as zero counts, not as unknown.
            migrationBuilder.AddColumn<bool>(
                name: "FirstBlood",
                table: "PlayerSessionWeapon",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "LevelDelta",
                table: "PlayerSessionWeapon",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "RevengeKills",
                table: "PlayerSessionWeapon",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "TeamKills",
                table: "PlayerSessionWeapon",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // numeric with no precision or scale is PostgreSQL's arbitrary-precision decimal,
            // matching the C# decimal mapping, so fractional WearDelta values are stored exactly.
            migrationBuilder.AddColumn<decimal>(
                name: "WearDelta",
                table: "PlayerSessionWeapon",
                type: "numeric",
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<int>(
                name: "XPDelta",
                table: "PlayerSessionWeapon",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // real is PostgreSQL's 4-byte float, mapped from C# float, so AliveTime and
            // WalkDistance keep only about seven significant digits.
            migrationBuilder.AddColumn<float>(
                name: "AliveTime",
                table: "PlayerSession",
                type: "real",
                nullable: false,
                defaultValue: 0f);

            migrationBuilder.AddColumn<int>(
                name: "EnergyRegenerateCount",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "HealCount",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "MMR",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Score",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "TeamPlacement",
                table: "PlayerSession",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<float>(
                name: "WalkDistance",
                table: "PlayerSession",
                type: "real",
                nullable: false,
                defaultValue: 0f);

            // Unlike the other added columns this one may be null, yet it has a default: existing
            // GameSession rows receive the text 1.1-1.6 when the column is added, and inserts that
            // omit the column get it too; only an explicit null leaves it empty.
            migrationBuilder.AddColumn<string>(
                name: "GameVersion",
                table: "GameSession",
                type: "text",
                nullable: true,
                defaultValue: "1.1-1.6");

            // Each row holds one squad's result within one game session. Id is generated as an
            // identity by default, so the database supplies it unless an insert gives a value
            // explicitly.
            migrationBuilder.CreateTable(
                name: "GameSessionTeams",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    GameSessionId = table.Column<long>(type: "bigint", nullable: false),
                    SquadId = table.Column<int>(type: "integer", nullable: false),
                    Kills = table.Column<int>(type: "integer", nullable: false),
                    Placement = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GameSessionTeams", x => x.Id);
                    // With cascade, deleting a GameSession also deletes its team rows, so no team
                    // row is left pointing at a missing session.
                    table.ForeignKey(
                        name: "FK_GameSessionTeams_GameSession_GameSessionId",
                        column: x => x.GameSessionId,
                        principalTable: "GameSession",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index foreign key columns on its own; this index serves lookups
            // of a session's teams and the cascade delete above.
            migrationBuilder.CreateIndex(
                name: "IX_GameSessionTeams_GameSessionId",
                table: "GameSessionTeams",
                column: "GameSessionId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The table and its rows go first, reversing the last step of Up.
            migrationBuilder.DropTable(
                name: "GameSessionTeams");

            // Dropping these columns loses the statistics recorded since Up ran; applying Up again
            // refills them with the defaults, not the old values.
            migrationBuilder.DropColumn(
                name: "FirstBlood",
                table: "PlayerSessionWeapon");

            migrationBuilder.DropColumn(
                name: "LevelDelta",
                table: "PlayerSessionWeapon");

            migrationBuilder.DropColumn(
                name: "RevengeKills",
                table: "PlayerSessionWeapon");

            migrationBuilder.DropColumn(
                name: "TeamKills",
                table: "PlayerSessionWeapon");

            migrationBuilder.DropColumn(
                name: "WearDelta",
                table: "PlayerSessionWeapon");

            migrationBuilder.DropColumn(
                name: "XPDelta",
                table: "PlayerSessionWeapon");

            migrationBuilder.DropColumn(
                name: "AliveTime",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "EnergyRegenerateCount",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "HealCount",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "MMR",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "Score",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "TeamPlacement",
                table: "PlayerSession");

            migrationBuilder.DropColumn(
                name: "WalkDistance",
                table: "PlayerSession");

            // GameVersion is dropped last, matching its addition just before the table in Up.
            migrationBuilder.DropColumn(
                name: "GameVersion",
                table: "GameSession");
        }
    }
}
