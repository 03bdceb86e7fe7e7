/*
 * Widens the three ad-identifier columns of the SingularEvents table from 32-bit integer to 64-bit
 * bigint when the migration is applied, and narrows them back when it is reverted. The attributes
 * tie it to GameContext, and the migration id orders it among the others.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230830093815_chngSingularModl")]
    public partial class chngSingularModl : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Widening keeps every stored value, since any integer up to 2,147,483,647 fits in a
            // bigint, which holds values up to 9,223,372,036,854,775,807.
            migrationBuilder.AlterColumn<long>(
                name: "FB_campaign_id",
                table: "SingularEvents",
                type: "bigint",
                oldClrType: typeof(int),
                oldType: "integer");

            // oldClrType and oldType record the prior column shape so the change can be compared
            // against it and reversed.
            migrationBuilder.AlterColumn<long>(
                name: "FB_adset_id",
                table: "SingularEvents",
                type: "bigint",
                oldClrType: typeof(int),
                oldType: "integer");

            migrationBuilder.AlterColumn<long>(
                name: "FB_ad_id",
                table: "SingularEvents",
                type: "bigint",
                oldClrType: typeof(int),
                oldType: "integer");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Narrowing back to integer needs every stored value to fit in 32 bits; a stored
            // identifier such as 3,000,000,000 cannot be converted, so the revert would fail.
            migrationBuilder.AlterColumn<int>(
                name: "FB_campaign_id",
                table: "SingularEvents",
                type: "integer",
                oldClrType: typeof(long),
                oldType: "bigint");

            migrationBuilder.AlterColumn<int>(
                name: "FB_adset_id",
                table: "SingularEvents",
                type: "integer",
                oldClrType: typeof(long),
                oldType: "bigint");

            // Down touches the same three columns as Up, so applying Up then Down restores the
            // original integer schema.
            migrationBuilder.AlterColumn<int>(
                name: "FB_ad_id",
                table: "SingularEvents",
                type: "integer",
                oldClrType: typeof(long),
                oldType: "bigint");
        }
    }
}
