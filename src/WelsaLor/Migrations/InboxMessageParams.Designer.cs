using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(WelsaLor.Data.GameContext))]
    [Migration("20231019111500_InboxMessageParams")]
    public partial class InboxMessageParams : Migration
    {
    }
}
