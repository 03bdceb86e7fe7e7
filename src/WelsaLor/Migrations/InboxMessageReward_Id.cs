/*
 * Adds a bigint Id column to the InboxMessageReward table as its primary key, and on rollback
 * removes the key and then the column.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations;

/// <inheritdoc />
[DbContext(typeof(GameContext))]
[Migration("20231019113430_InboxMessageReward_Id")]
public partial class InboxMessageReward_Id : Migration
{
	/// <inheritdoc />
	protected override void Up(MigrationBuilder migrationBuilder)
	{
		// The column is non-null with a default of 0 so rows already in the table can take it; the
		// Npgsql annotation makes it an identity column that PostgreSQL fills unless a value is
		// supplied.
		migrationBuilder.AddColumn<long>(
			name: "Id",
			table: "InboxMessageReward",
			type: "bigint",
			nullable: false,
			defaultValue: 0L)
			.Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

		// The key can only be added once the column it names exists.
		migrationBuilder.AddPrimaryKey(
			name: "PK_InboxMessageReward",
			table: "InboxMessageReward",
			column: "Id");
	}

	/// <inheritdoc />
	protected override void Down(MigrationBuilder migrationBuilder)
	{
		// Rollback runs Up in reverse, so the constraint goes before the column it covers.
		migrationBuilder.DropPrimaryKey(
			name: "PK_InboxMessageReward",
			table: "InboxMessageReward");

		// Dropping the column discards every stored Id value.
		migrationBuilder.DropColumn(
			name: "Id",
			table: "InboxMessageReward");
	}
}
