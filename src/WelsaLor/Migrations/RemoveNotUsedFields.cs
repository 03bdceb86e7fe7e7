/*
 * Entity Framework Core migration that drops the index on the Characters table's
 * EnergyDecreaseSession_Id column when applied and rebuilds it when rolled back, so Up and Down
 * mirror each other.
 */
#nullable disable

using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20240117143830_RemoveNotUsedFields")]
    public partial class RemoveNotUsedFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the index is removed here; the column and its data stay.
            migrationBuilder.DropIndex(
                name: "IX_Characters_EnergyDecreaseSession_Id",
                table: "Characters");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rebuilt as a non-unique, single-column index, since no unique flag is given.
            migrationBuilder.CreateIndex(
                name: "IX_Characters_EnergyDecreaseSession_Id",
                table: "Characters",
                column: "EnergyDecreaseSession_Id");
        }
    }
}
