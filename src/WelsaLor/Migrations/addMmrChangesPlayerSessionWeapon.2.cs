using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20231006091459_addMmrChangesPlayerSessionWeapon")]
    public partial class addMmrChangesPlayerSessionWeapon : Migration
    {
    }
}
