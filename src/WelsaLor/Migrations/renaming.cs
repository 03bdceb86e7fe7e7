/*
 * Reshapes the game-statistics tables in PostgreSQL. Up gives the weapon and character columns
 * shorter names, adds a SessionSessionId column to PlayersInfo filled from SessionId, and adds
 * death and play-time counters to characters. Down restores the old names and removes the added
 * columns. Both directions follow the same order: drop the foreign keys and indexes named after
 * the old columns, change the columns, then rebuild indexes and cascading keys under names that
 * match. The companion partial class records the resulting model, where PlayersInfo links to
 * SessionsInfo and both NFT tables link to PlayersInfo through required cascading keys.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    public partial class renaming : Migration
    {
        /// <summary>
        /// Renames keep each column's type and stored values; only the label changes. For example,
        /// the old PvpKills values in WeaponsNftsInfo become the Kills values.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Up starts by dropping the three foreign keys whose names carry the old column names.
            // All three come back at the end under names built from the renamed or new columns.
            migrationBuilder.DropForeignKey(
                name: "FK_CharactersNftsInfo_PlayersInfo_PlayerInfoId",
                table: "CharactersNftsInfo");

            // A rename does not carry this key over, because its column SessionId stays. The
            // replacement key added at the end points from SessionSessionId instead.
            migrationBuilder.DropForeignKey(
                name: "FK_PlayersInfo_SessionsInfo_SessionId",
                table: "PlayersInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_WeaponsNftsInfo_PlayersInfo_PlayerInfoId",
                table: "WeaponsNftsInfo");

            // This index is rebuilt later as IX_WeaponsNftsInfo_PlayerSessionId, once the column
            // it covers has its new name.
            migrationBuilder.DropIndex(
                name: "IX_WeaponsNftsInfo_PlayerInfoId",
                table: "WeaponsNftsInfo");

            // After this drop, SessionId has no index of its own. Session lookups use the index
            // built later on SessionSessionId.
            migrationBuilder.DropIndex(
                name: "IX_PlayersInfo_SessionId",
                table: "PlayersInfo");

            // No old weapon column name reappears as a new one, so these seven renames can run in
            // any order among themselves.
            migrationBuilder.RenameColumn(
                name: "WeaponNftIdentifier",
                table: "WeaponsNftsInfo",
                newName: "WeaponId");

            migrationBuilder.RenameColumn(
                name: "TotalHits",
                table: "WeaponsNftsInfo",
                newName: "Total");

            migrationBuilder.RenameColumn(
                name: "TotalDamageDone",
                table: "WeaponsNftsInfo",
                newName: "Damage");

            migrationBuilder.RenameColumn(
                name: "TotalAttacks",
                table: "WeaponsNftsInfo",
                newName: "Attacks");

            migrationBuilder.RenameColumn(
                name: "TimePlayedInSeconds",
                table: "WeaponsNftsInfo",
                newName: "SecondsPlayed");

            migrationBuilder.RenameColumn(
                name: "PvpKills",
                table: "WeaponsNftsInfo",
                newName: "Kills");

            // Existing weapon rows keep their player links, so the foreign key added at the end
            // holds. Within one table, every new name must be unused at the moment its rename runs.
            migrationBuilder.RenameColumn(
                name: "PlayerInfoId",
                table: "WeaponsNftsInfo",
                newName: "PlayerSessionId");

            // The character table's kill counter gets the same name as the weapon table's, Kills.
            // Column names only need to be unique within one table.
            migrationBuilder.RenameColumn(
                name: "PvpKills",
                table: "CharactersNftsInfo",
                newName: "Kills");

            migrationBuilder.RenameColumn(
                name: "PlayerInfoId",
                table: "CharactersNftsInfo",
                newName: "PlayerSessionId");

            // Renaming the index keeps the existing index instead of rebuilding it. The weapons
            // table drops its index above and builds it again below.
            migrationBuilder.RenameIndex(
                name: "IX_CharactersNftsInfo_PlayerInfoId",
                table: "CharactersNftsInfo",
                newName: "IX_CharactersNftsInfo_PlayerSessionId");

            // The old SessionId column is kept, and the model still maps it. Existing rows get
            // their SessionId copied here, so the foreign key added below links the same sessions.
            migrationBuilder.AddColumn<int>(
                name: "SessionSessionId",
                table: "PlayersInfo",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // This runs after the column exists and before its foreign key is added. A row whose
            // SessionId is 7 ends with SessionSessionId 7, while a row left at the default 0 would
            // make the key fail unless SessionsInfo held an Id of 0. The quotes stop PostgreSQL
            // from folding the mixed-case names to lowercase.
            migrationBuilder.Sql("UPDATE \"PlayersInfo\" SET \"SessionSessionId\" = \"SessionId\";");

            // Existing character rows start with 0 deaths and 0 seconds played.
            migrationBuilder.AddColumn<int>(
                name: "Deaths",
                table: "CharactersNftsInfo",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // These are whole seconds stored as integer, whereas the weapon table's SecondsPlayed
            // is numeric.
            migrationBuilder.AddColumn<int>(
                name: "SecondsPlayed",
                table: "CharactersNftsInfo",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_WeaponsNftsInfo_PlayerSessionId",
                table: "WeaponsNftsInfo",
                column: "PlayerSessionId");

            // The index on the new key column lets PostgreSQL find a session's players without
            // scanning the whole table, as it must when a session delete cascades.
            migrationBuilder.CreateIndex(
                name: "IX_PlayersInfo_SessionSessionId",
                table: "PlayersInfo",
                column: "SessionSessionId");

            // With cascade, deleting a PlayersInfo row makes the database delete that player's
            // CharactersNftsInfo rows.
            migrationBuilder.AddForeignKey(
                name: "FK_CharactersNftsInfo_PlayersInfo_PlayerSessionId",
                table: "CharactersNftsInfo",
                column: "PlayerSessionId",
                principalTable: "PlayersInfo",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Deleting a SessionsInfo row removes its players here, and through the two player
            // keys it also removes their character and weapon rows.
            migrationBuilder.AddForeignKey(
                name: "FK_PlayersInfo_SessionsInfo_SessionSessionId",
                table: "PlayersInfo",
                column: "SessionSessionId",
                principalTable: "SessionsInfo",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_WeaponsNftsInfo_PlayersInfo_PlayerSessionId",
                table: "WeaponsNftsInfo",
                column: "PlayerSessionId",
                principalTable: "PlayersInfo",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <summary>
        /// Down mirrors Up. It drops the keys and indexes named after the new columns, removes the
        /// added columns, restores the old names, and rebuilds the old indexes and keys.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_CharactersNftsInfo_PlayersInfo_PlayerSessionId",
                table: "CharactersNftsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_PlayersInfo_SessionsInfo_SessionSessionId",
                table: "PlayersInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_WeaponsNftsInfo_PlayersInfo_PlayerSessionId",
                table: "WeaponsNftsInfo");

            migrationBuilder.DropIndex(
                name: "IX_WeaponsNftsInfo_PlayerSessionId",
                table: "WeaponsNftsInfo");

            migrationBuilder.DropIndex(
                name: "IX_PlayersInfo_SessionSessionId",
                table: "PlayersInfo");

            // Dropping these columns discards their data; running Up again starts deaths and seconds
            // played at 0 and copies the session links again.
            migrationBuilder.DropColumn(
                name: "SessionSessionId",
                table: "PlayersInfo");

            migrationBuilder.DropColumn(
                name: "Deaths",
                table: "CharactersNftsInfo");

            migrationBuilder.DropColumn(
                name: "SecondsPlayed",
                table: "CharactersNftsInfo");

            // As in Up, no target name is in use when its rename runs, so these renames need not
            // reverse Up's exact order.
            migrationBuilder.RenameColumn(
                name: "WeaponId",
                table: "WeaponsNftsInfo",
                newName: "WeaponNftIdentifier");

            migrationBuilder.RenameColumn(
                name: "Total",
                table: "WeaponsNftsInfo",
                newName: "TotalHits");

            migrationBuilder.RenameColumn(
                name: "Damage",
                table: "WeaponsNftsInfo",
                newName: "TotalDamageDone");

            migrationBuilder.RenameColumn(
                name: "Kills",
                table: "WeaponsNftsInfo",
                newName: "PvpKills");

            migrationBuilder.RenameColumn(
                name: "PlayerSessionId",
                table: "WeaponsNftsInfo",
                newName: "PlayerInfoId");

            migrationBuilder.RenameColumn(
                name: "Attacks",
                table: "WeaponsNftsInfo",
                newName: "TotalAttacks");

            migrationBuilder.RenameColumn(
                name: "SecondsPlayed",
                table: "WeaponsNftsInfo",
                newName: "TimePlayedInSeconds");

            // The kill values go back into PvpKills, the column Up renamed to Kills.
            migrationBuilder.RenameColumn(
                name: "Kills",
                table: "CharactersNftsInfo",
                newName: "PvpKills");

            migrationBuilder.RenameColumn(
                name: "PlayerSessionId",
                table: "CharactersNftsInfo",
                newName: "PlayerInfoId");

            // The character index is renamed back rather than rebuilt, matching how Up handled it.
            migrationBuilder.RenameIndex(
                name: "IX_CharactersNftsInfo_PlayerSessionId",
                table: "CharactersNftsInfo",
                newName: "IX_CharactersNftsInfo_PlayerInfoId");

            migrationBuilder.CreateIndex(
                name: "IX_WeaponsNftsInfo_PlayerInfoId",
                table: "WeaponsNftsInfo",
                column: "PlayerInfoId");

            // This restores the index Up dropped. Up left the SessionId column and its values in
            // place.
            migrationBuilder.CreateIndex(
                name: "IX_PlayersInfo_SessionId",
                table: "PlayersInfo",
                column: "SessionId");

            migrationBuilder.AddForeignKey(
                name: "FK_CharactersNftsInfo_PlayersInfo_PlayerInfoId",
                table: "CharactersNftsInfo",
                column: "PlayerInfoId",
                principalTable: "PlayersInfo",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // PostgreSQL checks existing rows when a foreign key is added, so this step succeeds
            // only if every SessionId matches an Id in SessionsInfo.
            migrationBuilder.AddForeignKey(
                name: "FK_PlayersInfo_SessionsInfo_SessionId",
                table: "PlayersInfo",
                column: "SessionId",
                principalTable: "SessionsInfo",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // This runs after the rename back to PlayerInfoId, so the key is built on the column
            // under its old name.
            migrationBuilder.AddForeignKey(
                name: "FK_WeaponsNftsInfo_PlayersInfo_PlayerInfoId",
                table: "WeaponsNftsInfo",
                column: "PlayerInfoId",
                principalTable: "PlayersInfo",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
