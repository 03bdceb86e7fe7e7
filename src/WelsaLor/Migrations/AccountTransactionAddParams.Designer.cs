using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using WelsaLor.Data;
#nullable disable

namespace WelsaLor.Migrations
{
    public partial class AccountTransactionAddParams : Migration
    {
    }
}
