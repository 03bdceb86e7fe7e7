/*
 * Adds a descending index on player_session.utc_started through raw SQL when the migration is
 * applied, and drops it again when rolled back.
 */
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GameContext))]
    [Migration("20230616150015_UtcStartedPlayerSessionIndex")]
    public partial class UtcStartedPlayerSessionIndex : Migration
    {
        protected override void Up(MigrationBuilder mb)
        {
            // IF NOT EXISTS makes this a no-op when the index is already present, instead of an
            // error.
            mb.Sql(@"
                CREATE INDEX IF NOT EXISTS player_session_utc_started_idx ON player_session (
                    utc_started DESC
                );
            ");
        }

        protected override void Down(MigrationBuilder mb)
        {
            // IF EXISTS lets rollback succeed even if the index was never created.
            mb.Sql(@"
                DROP INDEX IF EXISTS player_session_utc_started_idx;
            ");
        }
    }
}
