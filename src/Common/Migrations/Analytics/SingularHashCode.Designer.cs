using Common.SingularContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20231129132626_SingularHashCode")]
    public partial class SingularHashCode : Migration
    {
    }
}
