using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using WelsaLor.Data;

#nullable disable

namespace WelsaLor.Migrations
{
    public partial class UserIdAndTimestampInSingularEvents : Migration
    {
    }
}
