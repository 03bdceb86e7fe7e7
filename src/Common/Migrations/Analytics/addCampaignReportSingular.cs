using Common.SingularContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Common.Migrations.Analytics
{
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20231108132701_addCampaignReportSingular")]
    public partial class addCampaignReportSingular : Migration
    {
    }
}
