using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class MergeMigrations : Migration
    {
    }
}
