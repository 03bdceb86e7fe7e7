/*
 * Applies one schema change through EF Core's MigrationBuilder, tied to GameContext by the
 * attributes above. It drops the SingularEvents table, adds a column each to PlayerSession and
 * BattlePass, and creates an AccountLoadouts table whose rows hang off PlayerAccounts by
 * AccountId.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231004090015_AccountLoadoutsTable")]
    public partial class AccountLoadoutsTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards any rows it still holds, so that data is lost when
            // this step runs.
            migrationBuilder.DropTable(
                name: "SingularEvents");

            // Nullable, so existing PlayerSession rows can take null here and need no default
            // value.
            migrationBuilder.AddColumn<int>(
                name: "AccountLoadoutId",
                table: "PlayerSession",
                type: "integer",
                nullable: true);

            // The column is non-nullable, so existing BattlePass rows need a value when it is
            // added; the default fills each of them with 0.
            migrationBuilder.AddColumn<int>(
                name: "ExtraTokenUsed",
                table: "BattlePass",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateTable(
                name: "AccountLoadouts",
                columns: table => new
                {
                    AccountId = table.Column<string>(type: "text", nullable: false),
                    Loadout1 = table.Column<int>(type: "integer", nullable: false),
                    Loadout2 = table.Column<bool>(type: "boolean", nullable: false),
                    Loadout3 = table.Column<long>(type: "bigint", nullable: false),
                    Loadout1Owned = table.Column<string>(type: "text", nullable: true),
                    Loadout2Owned = table.Column<string>(type: "text", nullable: true),
                    Loadout3Owned = table.Column<string>(type: "text", nullable: true),
                    DemoPerksLoadout1 = table.Column<string>(type: "text", nullable: true),
                    DemoPerksLoadout2 = table.Column<string>(type: "text", nullable: true),
                    DemoPerksLoadout3 = table.Column<string>(type: "text", nullable: true),
                    DemoPerksLoadout1Owned = table.Column<string>(type: "text", nullable: true),
                    DemoPerksLoadout2Owned = table.Column<string>(type: "text", nullable: true),
                    DemoPerksLoadout3Owned = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // AccountId is both the primary key and the foreign key, so an account can
                    // have at most one AccountLoadouts row.
                    table.PrimaryKey("PK_AccountLoadouts", x => x.AccountId);
                    // With cascade, deleting a PlayerAccounts row also deletes its matching
                    // AccountLoadouts row.
                    table.ForeignKey(
                        name: "FK_AccountLoadouts_PlayerAccounts_AccountId",
                        column: x => x.AccountId,
                        principalTable: "PlayerAccounts",
                        principalColumn: "AccountId",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
