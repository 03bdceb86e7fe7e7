using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230828131254_ArenaLadderAndRewardChanges")]
    public partial class ArenaLadderAndRewardChanges : Migration
    {
    }
}
