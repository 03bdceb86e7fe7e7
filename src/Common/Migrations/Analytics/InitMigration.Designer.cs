using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    [DbContext(typeof(global::Common.SingularContext.AnalyticsContext))]
    [Migration("20231027165002_InitMigration")]
    public partial class InitMigration : Migration
    {
    }
}
