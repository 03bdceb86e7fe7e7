using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using WelsaLor.Data;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class BattlePassV2 : Migration
    {
    }
}
