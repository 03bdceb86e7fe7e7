using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230908150407_addSessionTeamsDifferenceCreatedUtc")]
    public partial class addSessionTeamsDifferenceCreatedUtc : Migration
    {
    }
}
