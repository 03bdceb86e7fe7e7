#nullable disable
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelsaLor.Migrations;

[DbContext(typeof(GameContext))]
[Migration("20231108103558_IsOnMaintenanceGameVersions")]
public partial class IsOnMaintenanceGameVersions : Migration
{
}
