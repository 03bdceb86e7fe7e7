#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class mplayercharacterstat : Migration
    {
    }
}
