/*
 * Adds a nullable text column UnityUserId to the HomeScreenImpression table when the migration is
 * applied, and drops it when rolled back.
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
    [Migration("20230711085404_CHSUnityUserId")]
    public partial class CHSUnityUserId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows get null and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "UnityUserId",
                table: "HomeScreenImpression",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every value stored in it, so rolling back loses that
            // data.
            migrationBuilder.DropColumn(
                name: "UnityUserId",
                table: "HomeScreenImpression");
        }
    }
}
