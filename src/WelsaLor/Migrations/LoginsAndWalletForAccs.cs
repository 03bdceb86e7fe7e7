#nullable disable

using Common.Utils;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class LoginsAndWalletForAccs : Migration
    {
    }
}
