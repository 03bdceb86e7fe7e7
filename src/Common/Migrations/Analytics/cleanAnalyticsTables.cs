/*
 * Removes a set of analytics event tables from the PostgreSQL database behind AnalyticsContext. Up
 * queues one DropTable operation per table on the MigrationBuilder. EF Core turns that queue into
 * DROP TABLE statements and runs them in the listed order when the migration is applied. The
 * identifier in the Migration attribute places this step in the context's migration history, so it
 * runs after migrations with earlier identifiers and is recorded there once it has been applied.
 */
using Common.SingularContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    [DbContext(typeof(AnalyticsContext))]
    [Migration("20240325150738_cleanAnalyticsTables")]
    public partial class cleanAnalyticsTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each DropTable call only records an operation, and the database is not touched until
            // the migration is applied. Dropping a table deletes its rows along with the indexes
            // and constraints defined on it.
            migrationBuilder.DropTable(
                name: "AdViewEvents");

            migrationBuilder.DropTable(
                name: "AppLoaderAssetManagerInitedEvents");

            migrationBuilder.DropTable(
                name: "AppLoaderQualityInitedEvents");

            // The PostgreSQL provider quotes identifiers, so each string must match the stored
            // table name exactly, including case. That is why AppLoaderSDKsIniteds keeps its
            // irregular suffix and capitals as written.
            migrationBuilder.DropTable(
                name: "AppLoaderSDKsIniteds");

            migrationBuilder.DropTable(
                name: "AppLoaderStartEvents");

            migrationBuilder.DropTable(
                name: "AppLoaderStartLoadAssetbundlesEvents");

            migrationBuilder.DropTable(
                name: "AssetBundleLoadedEvents");

            migrationBuilder.DropTable(
                name: "AuthenticationEvents");

            migrationBuilder.DropTable(
                name: "CheckingTutorialEvents");

            migrationBuilder.DropTable(
                name: "ClaimRewardBattlePassEvents");

            // ClaimRewardCarreerRoadEvents is spelled as the table is named. Changing the spelling
            // would target a table that does not exist, and applying the migration would then
            // fail.
            migrationBuilder.DropTable(
                name: "ClaimRewardCarreerRoadEvents");

            migrationBuilder.DropTable(
                name: "ClaimRewardDailyLoginEvents");

            migrationBuilder.DropTable(
                name: "ClaimRewardDailyVideoEvents");

            migrationBuilder.DropTable(
                name: "ClientDeviceEvents");

            migrationBuilder.DropTable(
                name: "ConnectedToGameEvents");

            migrationBuilder.DropTable(
                name: "CraftingWeaponDismantleEvents");

            migrationBuilder.DropTable(
                name: "CraftingWeaponFusionEvents");

            migrationBuilder.DropTable(
                name: "CraftingWeaponUpgradeEvents");

            migrationBuilder.DropTable(
                name: "CreateGuestAccountFinishedEvents");

            migrationBuilder.DropTable(
                name: "CreateGuestAccountStartedEvents");

            migrationBuilder.DropTable(
                name: "DeviceInfoEvents");

            migrationBuilder.DropTable(
                name: "DisplaySearchingForMatchPanelEvents");

            migrationBuilder.DropTable(
                name: "EndMatchEvents");

            migrationBuilder.DropTable(
                name: "FindingGameEvents");

            migrationBuilder.DropTable(
                name: "FirstPurchaseEvents");

            migrationBuilder.DropTable(
                name: "GameplayManagerInitializedEvents");

            migrationBuilder.DropTable(
                name: "GameplayManagerInitializingEvents");

            migrationBuilder.DropTable(
                name: "GameplayPlayEvents");

            migrationBuilder.DropTable(
                name: "GameplayResultEvents");

            // GDPRCloseEvents and GDPRShowEvents keep their upper-case prefix because quoted
            // PostgreSQL names are case-sensitive. A lower-cased string would name a different
            // table.
            migrationBuilder.DropTable(
                name: "GDPRCloseEvents");

            migrationBuilder.DropTable(
                name: "GDPRShowEvents");

            // GeneralAnalyticsEventAsJson is singular and the next name is plural. Each string has
            // to match its existing table, because a name with no matching table makes its
            // statement fail at apply time.
            migrationBuilder.DropTable(
                name: "GeneralAnalyticsEventAsJson");

            migrationBuilder.DropTable(
                name: "GeneralAnalyticsEventsAsColumns");

            migrationBuilder.DropTable(
                name: "GetCareerXPEvents");

            migrationBuilder.DropTable(
                name: "IngameTutorialEvents");

            migrationBuilder.DropTable(
                name: "InitializeMainMenuSceneEvents");

            migrationBuilder.DropTable(
                name: "LoggedInInTutorialEvents");

            // LoginEventEvents, LoginEvents and LoginEvtEvents are three separate tables with
            // similar names, and all three are dropped.
            migrationBuilder.DropTable(
                name: "LoginEventEvents");

            migrationBuilder.DropTable(
                name: "LoginEvents");

            migrationBuilder.DropTable(
                name: "LoginEvtEvents");

            migrationBuilder.DropTable(
                name: "MainMenuLoadedEvents");

            migrationBuilder.DropTable(
                name: "MatchMakingSuccessEvents");

            migrationBuilder.DropTable(
                name: "MatchPlayedEvents");

            // MenuTutoralEvents and MenuTutorialWithStepsEvents are distinct tables. The first
            // keeps its spelling so that it matches the stored name.
            migrationBuilder.DropTable(
                name: "MenuTutoralEvents");

            migrationBuilder.DropTable(
                name: "MenuTutorialWithStepsEvents");

            migrationBuilder.DropTable(
                name: "NewUserEvents");

            migrationBuilder.DropTable(
                name: "OnApplicationFocusEvents");

            migrationBuilder.DropTable(
                name: "OnApplicationPauseEvents");

            migrationBuilder.DropTable(
                name: "OnApplicationQuitEvents");

            // PlayerLoadoutEventEvents and PlayerLoadoutEvents are two different tables, and each
            // gets its own drop.
            migrationBuilder.DropTable(
                name: "PlayerLoadoutEventEvents");

            migrationBuilder.DropTable(
                name: "PlayerLoadoutEvents");

            migrationBuilder.DropTable(
                name: "ProcessCharacterUpgradeEvents");

            migrationBuilder.DropTable(
                name: "RegistrationEvents");

            migrationBuilder.DropTable(
                name: "ScreenViewEvents");

            migrationBuilder.DropTable(
                name: "StartMatchEvents");

            // The drops run in alphabetical order. The generated statements carry no CASCADE, so
            // PostgreSQL would refuse to drop any table here that a foreign key from a table
            // outside this list still references.
            migrationBuilder.DropTable(
                name: "TutoriallsNeededEvents");
        }
    }
}
