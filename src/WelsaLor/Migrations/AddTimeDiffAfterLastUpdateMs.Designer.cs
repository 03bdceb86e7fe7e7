using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations;

/// <inheritdoc />
[DbContext(typeof(global::WelsaLor.Data.GameContext))]
[Migration("20230904132147_AddTimeDiffAfterLastUpdateMs")]
public partial class AddTimeDiffAfterLastUpdateMs : Migration {
}
