using Common.SingularContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Common.Migrations.Analytics
{
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20231106162845_addspendEurAnalytics")]
    public partial class addspendEurAnalytics : Migration
    {
    }
}
