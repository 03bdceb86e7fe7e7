/*
 * Creates the BorrowUnlockEvent table in PostgreSQL through an EF Core migration, with each row
 * tied to a PlayerAccounts row by AccountId.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class Liveevents : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // QueueCode holds a uint but is stored as bigint, since values up to 4,294,967,295
            // would not fit PostgreSQL integer, whose maximum is 2,147,483,647; EventId is
            // generated by the database unless a value is supplied.
            migrationBuilder.CreateTable(
                name: "BorrowUnlockEvent",
                columns: table => new
                {
                    EventId = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    QueueCode = table.Column<uint>(type: "bigint", nullable: false),
                    AccountId = table.Column<int>(type: "integer", nullable: false),
                    UnlockEvenType = table.Column<int>(type: "integer", nullable: false),
                    UpgradeType = table.Column<int>(type: "integer", nullable: false),
                    TxId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The key lists AccountId before EventId, so its index orders rows by account
                    // first and can serve lookups by account alone.
                    table.PrimaryKey("PK_BorrowUnlockEvent", x => new { x.AccountId, x.EventId });
                    // Every AccountId must match an existing PlayerAccounts Id, and deleting an
                    // account deletes all of its events.
                    table.ForeignKey(
                        name: "FK_BorrowUnlockEvent_PlayerAccounts_AccountId",
                        column: x => x.AccountId,
                        principalTable: "PlayerAccounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
