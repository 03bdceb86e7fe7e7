/*
 * Entity Framework Core migration for the analytics context that replaces the AccountArenas table
 * with a new UaMonetizationReports table. The new table holds one row per report, keyed by a
 * generated integer Id, with a date, two revenue totals and paired metric columns suffixed _rv and
 * _it, each group having its own last-update timestamp.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Common.Migrations.Analytics
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(SingularContext.AnalyticsContext))]
    [Migration("20231102153832_addUaMonetizationReports")]
    public partial class addUaMonetizationReports : Migration
    {
        /// <summary>
        /// Applying the migration first drops the old table and then creates the new one; no rows
        /// are carried across between them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping removes AccountArenas together with all of its stored data.
            migrationBuilder.DropTable(
                name: "AccountArenas");

            // Every column is non-nullable, so each insert must supply all values. A PostgreSQL
            // numeric without precision keeps the decimals exactly, with no fixed scale.
            migrationBuilder.CreateTable(
                name: "UaMonetizationReports",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    date = table.Column<DateOnly>(type: "date", nullable: false),
                    total_ad_revenue_amt = table.Column<decimal>(type: "numeric", nullable: false),
                    total_ad_revenue = table.Column<decimal>(type: "numeric", nullable: false),
                    app_opens_rv = table.Column<decimal>(type: "numeric", nullable: false),
                    rcv_value_rv = table.Column<decimal>(type: "numeric", nullable: false),
                    psh_value_rv = table.Column<decimal>(type: "numeric", nullable: false),
                    psh_count_rv = table.Column<decimal>(type: "numeric", nullable: false),
                    rcvPct_rv = table.Column<decimal>(type: "numeric", nullable: false),
                    pshPct_rv = table.Column<decimal>(type: "numeric", nullable: false),
                    app_opens_it = table.Column<decimal>(type: "numeric", nullable: false),
                    rcv_value_it = table.Column<decimal>(type: "numeric", nullable: false),
                    psh_value_it = table.Column<decimal>(type: "numeric", nullable: false),
                    psh_count_it = table.Column<decimal>(type: "numeric", nullable: false),
                    last_update_utc_rv = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    last_update_utc_it = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Id is an identity-by-default column, so PostgreSQL generates it unless an
                    // insert supplies an explicit value.
                    table.PrimaryKey("PK_UaMonetizationReports", x => x.Id);
                });
        }
    }
}
