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
    [Migration("20230616150015_UtcStartedPlayerSessionIndex")]
    public partial class UtcStartedPlayerSessionIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateIndex(
                name: "IX_PlayerSession_UtcStarted",
                table: "PlayerSession",
                column: "UtcStarted");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_PlayerSession_UtcStarted",
                table: "PlayerSession");
        }
    }
}
