/*
 * Moves the AccountLoadouts primary key from AccountId to an identity Id, so an account can own
 * several loadouts, and links PlayerSession rows to a loadout. Up runs in a fixed order: drop the
 * constraints on AccountId, change the columns, add the new key, then add indexes and foreign
 * keys. Down undoes these steps in reverse order.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231004090957_PlayerSessioAccountLoadoutFK")]
    public partial class PlayerSessioAccountLoadoutFK : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropped here and re-created below without onDelete, so the link to PlayerAccounts
            // changes from Cascade to the NoAction default.
            migrationBuilder.DropForeignKey(
                name: "FK_AccountLoadouts_PlayerAccounts_AccountId",
                table: "AccountLoadouts");

            // The old key is on AccountId, and PostgreSQL keeps primary key columns NOT NULL. It
            // must go before AccountId can be made nullable below.
            migrationBuilder.DropPrimaryKey(
                name: "PK_AccountLoadouts",
                table: "AccountLoadouts");

            // Identity by default fills Id on insert when no value is given, but still accepts
            // explicit values. Existing Id values are kept.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "AccountLoadouts",
                type: "integer",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer")
                .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            // A nullable AccountId lets a loadout exist without a PlayerAccounts row.
            migrationBuilder.AlterColumn<string>(
                name: "AccountId",
                table: "AccountLoadouts",
                type: "text",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "text");

            // This fails if existing rows repeat an Id value.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AccountLoadouts",
                table: "AccountLoadouts",
                column: "Id");

            // Indexes the column that the PlayerSession foreign key added at the end uses for
            // lookups.
            migrationBuilder.CreateIndex(
                name: "IX_PlayerSession_AccountLoadoutId",
                table: "PlayerSession",
                column: "AccountLoadoutId");

            migrationBuilder.CreateIndex(
                name: "IX_AccountLoadouts_AccountId",
                table: "AccountLoadouts",
                column: "AccountId");

            // This index is not unique, so one account may have several rows with the same
            // IsSelected value.
            migrationBuilder.CreateIndex(
                name: "IX_AccountLoadouts_AccountId_IsSelected",
                table: "AccountLoadouts",
                columns: new[] { "AccountId", "IsSelected" });

            // With no onDelete given, deleting a PlayerAccounts row that still has loadouts is
            // rejected instead of cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_AccountLoadouts_PlayerAccounts_AccountId",
                table: "AccountLoadouts",
                column: "AccountId",
                principalTable: "PlayerAccounts",
                principalColumn: "AccountId");

            // Needs PK_AccountLoadouts on Id, so it must come after AddPrimaryKey.
            migrationBuilder.AddForeignKey(
                name: "FK_PlayerSession_AccountLoadouts_AccountLoadoutId",
                table: "PlayerSession",
                column: "AccountLoadoutId",
                principalTable: "AccountLoadouts",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys are dropped first. The PlayerSession one depends on
            // PK_AccountLoadouts, which is removed below.
            migrationBuilder.DropForeignKey(
                name: "FK_AccountLoadouts_PlayerAccounts_AccountId",
                table: "AccountLoadouts");

            migrationBuilder.DropForeignKey(
                name: "FK_PlayerSession_AccountLoadouts_AccountLoadoutId",
                table: "PlayerSession");

            migrationBuilder.DropIndex(
                name: "IX_PlayerSession_AccountLoadoutId",
                table: "PlayerSession");

            // The key must be dropped before AccountId can be set back to NOT NULL and made the
            // key again.
            migrationBuilder.DropPrimaryKey(
                name: "PK_AccountLoadouts",
                table: "AccountLoadouts");

            migrationBuilder.DropIndex(
                name: "IX_AccountLoadouts_AccountId",
                table: "AccountLoadouts");

            migrationBuilder.DropIndex(
                name: "IX_AccountLoadouts_AccountId_IsSelected",
                table: "AccountLoadouts");

            // This fails if any row still has a null AccountId.
            migrationBuilder.AlterColumn<string>(
                name: "AccountId",
                table: "AccountLoadouts",
                type: "text",
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "text",
                oldNullable: true);

            // Removes the identity generation, so inserts must then supply Id themselves.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "AccountLoadouts",
                type: "integer",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer")
                .OldAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            // This fails if two loadouts share an AccountId, for example two loadouts on one
            // account.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AccountLoadouts",
                table: "AccountLoadouts",
                column: "AccountId");

            // Restores cascading deletes from PlayerAccounts.
            migrationBuilder.AddForeignKey(
                name: "FK_AccountLoadouts_PlayerAccounts_AccountId",
                table: "AccountLoadouts",
                column: "AccountId",
                principalTable: "PlayerAccounts",
                principalColumn: "AccountId",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
