using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20240305084333_CharacterHatchingSpecies")]
    public partial class CharacterHatchingSpecies : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

        }
    }
}
