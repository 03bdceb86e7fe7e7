/*
 * Declares the MMRStats migration's public parameterless constructor in its own part of the
 * partial class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using WelsaLor.Data;

#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8625

#nullable disable

namespace WelsaLor.Migrations;

public partial class MMRStats : Migration {
    /// <summary>
    /// Empty body: only the base Migration constructor runs.
    /// </summary>
    public MMRStats() { }
}
