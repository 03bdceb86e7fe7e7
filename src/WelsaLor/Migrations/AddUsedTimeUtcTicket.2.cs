using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230811172714_AddUsedTimeUtcTicket")]
    public partial class AddUsedTimeUtcTicket : Migration
    {
    }
}
