using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    [DbContext(typeof(GameContext))]
    [Migration("20240401100226_UniqueAccountArenaIndex")]
    public partial class UniqueAccountArenaIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_AccountArenas_AccountId_EventId",
                table: "AccountArenas");

            migrationBuilder.CreateIndex(
                name: "IX_AccountArenas_AccountId_EventId",
                table: "AccountArenas",
                columns: new[] { "AccountId", "EventId" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_AccountArenas_AccountId_EventId",
                table: "AccountArenas");

            migrationBuilder.CreateIndex(
                name: "IX_AccountArenas_AccountId_EventId",
                table: "AccountArenas",
                columns: new[] { "AccountId", "EventId" });
        }
    }
}
