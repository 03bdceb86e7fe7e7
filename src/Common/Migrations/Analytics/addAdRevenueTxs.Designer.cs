using Common.SingularContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Common.Migrations.Analytics
{
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20231110112954_addAdRevenueTxs")]
    public partial class addAdRevenueTxs : Migration {
    }
}
