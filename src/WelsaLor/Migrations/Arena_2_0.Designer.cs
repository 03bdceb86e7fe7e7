using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json.Linq;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    [DbContext(typeof(GameContext))]
    [Migration("20240429104052_Arena_2_0")]
    public partial class Arena_2_0 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_AccountArenas_AccountId_EventId",
                table: "AccountArenas");

            migrationBuilder.AddColumn<bool>(
                name: "IsPremium",
                table: "AccountArenas",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.CreateIndex(
                name: "IX_AccountArenas_AccountId_EventId_IsPremium",
                table: "AccountArenas",
                columns: new[] { "AccountId", "EventId", "IsPremium" },
                unique: true)
                .Annotation("Npgsql:IndexInclude", new[] { "LeaderboardScore" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_AccountArenas_AccountId_EventId_IsPremium",
                table: "AccountArenas");

            migrationBuilder.DropColumn(
                name: "IsPremium",
                table: "AccountArenas");

            migrationBuilder.CreateIndex(
                name: "IX_AccountArenas_AccountId_EventId",
                table: "AccountArenas",
                columns: new[] { "AccountId", "EventId" },
                unique: true);
        }
    }
}
