using Common.SingularContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    public partial class reworkReportsModels : Migration
    {
    }
}
