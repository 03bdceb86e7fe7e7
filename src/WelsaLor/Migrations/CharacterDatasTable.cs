using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class CharacterDatasTable : Migration
    {
    }
}
