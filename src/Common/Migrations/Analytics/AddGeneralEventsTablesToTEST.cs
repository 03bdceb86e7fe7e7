using Common.SingularContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20240306103513_AddGeneralEventsTablesToTEST")]
    public partial class AddGeneralEventsTablesToTEST : Migration
    {
    }
}
