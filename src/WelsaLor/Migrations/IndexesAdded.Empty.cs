using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using WelsaLor.Data;

#nullable disable

namespace WelsaLor.Migrations
{
    public partial class IndexesAdded : Migration
    {
    }
}
