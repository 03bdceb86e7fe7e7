/*
 * Adds a non-null bigint EventHashCode column to SingularEvents on upgrade and drops it again on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Common.Migrations.Analytics;

public partial class SingularHashCode : Migration {
    protected override void Up(MigrationBuilder migrationBuilder) {
        // Rows already in the table receive 0, since a non-nullable column needs a value for them.
        migrationBuilder.AddColumn<long>(
            name: "EventHashCode",
            table: "SingularEvents",
            type: "bigint",
            nullable: false,
            defaultValue: 0L);
    }

    protected override void Down(MigrationBuilder migrationBuilder) {
        migrationBuilder.DropColumn(
            name: "EventHashCode",
            table: "SingularEvents");
    }
}
