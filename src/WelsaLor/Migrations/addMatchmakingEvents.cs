#nullable disable

using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace WelsaLor.Migrations
{
    [DbContext(typeof(GameContext))]
    [Migration("20240115163832_addMatchmakingEvents")]
    public partial class addMatchmakingEvents : Migration
    {
    }
}
