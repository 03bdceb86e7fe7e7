using Common.SingularContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20240129081602_addPlatformSingularEvent")]
    public partial class addPlatformSingularEvent : Migration
    {
    }
}
