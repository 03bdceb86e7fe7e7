/*
 * Replaces three indexes on the UnityServerConnectionLog table with one covering index, and
 * reverses that change on rollback. Up drops the AccountId, provider/platform/date and
 * session/account indexes, then builds one index keyed by date, provider and session; Down drops
 * it and recreates the three earlier definitions.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230721101427_IndexRework")]
    public partial class IndexRework : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_UnityServerConnectionLog_AccountId",
                table: "UnityServerConnectionLog");

            // The name must match the stored index name exactly, including the trailing tilde, or
            // the drop fails.
            migrationBuilder.DropIndex(
                name: "IX_UnityServerConnectionLog_HostingProvider_RuntimePlatform_Ut~",
                table: "UnityServerConnectionLog");

            migrationBuilder.DropIndex(
                name: "IX_UnityServerConnectionLog_SessionId_AccountId",
                table: "UnityServerConnectionLog");

            // UtcDate leads the key so date-range filters can seek into the index; the INCLUDE
            // columns sit in its leaf entries, letting PostgreSQL read ping, platform and
            // connection type without table lookups.
            migrationBuilder.CreateIndex(
                name: "IX_UnityServerConnectionLog_Grafana_Full",
                table: "UnityServerConnectionLog",
                columns: new[] { "UtcDate", "HostingProvider", "SessionId" })
                .Annotation("Npgsql:IndexInclude", new[] { "ConnectionType", "RuntimePlatform", "Ping95", "Ping90", "Ping50" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Steps run opposite to Up.
            migrationBuilder.DropIndex(
                name: "IX_UnityServerConnectionLog_Grafana_Full",
                table: "UnityServerConnectionLog");

            migrationBuilder.CreateIndex(
                name: "IX_UnityServerConnectionLog_AccountId",
                table: "UnityServerConnectionLog",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_UnityServerConnectionLog_HostingProvider_RuntimePlatform_Ut~",
                table: "UnityServerConnectionLog",
                columns: new[] { "HostingProvider", "RuntimePlatform", "UtcDate" })
                .Annotation("Npgsql:IndexInclude", new[] { "SessionId", "Ping95" });

            migrationBuilder.CreateIndex(
                name: "IX_UnityServerConnectionLog_SessionId_AccountId",
                table: "UnityServerConnectionLog",
                columns: new[] { "SessionId", "AccountId" });
        }
    }
}
