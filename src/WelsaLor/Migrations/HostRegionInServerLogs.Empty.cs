namespace WelsaLor.Migrations;
using Microsoft.EntityFrameworkCore.Migrations;

public partial class HostRegionInServerLogs : Migration {
}
