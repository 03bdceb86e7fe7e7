using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

using Common.SingularContext;
using Common.SingularContext.Analytics; 

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20240306162935_addGameEvent")]
    public partial class addGameEvent : Migration
    {
    }
}
