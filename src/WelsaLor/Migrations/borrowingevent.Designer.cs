using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    [DbContext(typeof(WelsaLor.Data.GameContext))]
    [Migration("20230505132829_borrowing-event")]
    public partial class borrowingevent : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "BorrowingEvent",
                columns: table => new
                {
                    LendersId = table.Column<string>(type: "text", nullable: false),
                    BorrowersId = table.Column<string>(type: "text", nullable: false),
                    ItemId = table.Column<int>(type: "integer", nullable: false),
                    EventsEventId = table.Column<int>(type: "integer", nullable: false)
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BorrowingEvent");
        }
    }
}
