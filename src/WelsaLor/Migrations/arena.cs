using WelsaLor.Data;
using WelsaLor.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class arena : Migration
    {
    }
}
