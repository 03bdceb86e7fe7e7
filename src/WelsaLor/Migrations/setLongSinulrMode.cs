using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelsaLor.Migrations;

[DbContext(typeof(GameContext))]
[Migration("20230830105140_setLongSinulrMode")]
public partial class setLongSinulrMode : Migration
{
}
