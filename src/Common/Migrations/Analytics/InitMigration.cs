/*
 * Reverts the analytics database schema by dropping every event and report table named in Down. EF
 * Core runs Down when this migration is rolled back to an earlier target. The calls share no state
 * and each names one table by its literal string, so after a successful rollback none of these
 * tables or their rows remain.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Common.Migrations.Analytics
{
    /// <inheritdoc />
    public partial class InitMigration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No schema argument is passed, so each drop targets the table under the provider's
            // default schema.
            migrationBuilder.DropTable(
                name: "AccountArenas");

            // Dropping a table deletes its rows with it, and nothing here copies data out first,
            // so a rollback erases every recorded event.
            migrationBuilder.DropTable(
                name: "AdViewEvents");

            migrationBuilder.DropTable(
                name: "AppLoaderAssetManagerInitedEvents");

            migrationBuilder.DropTable(
                name: "AppLoaderQualityInitedEvents");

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

            migrationBuilder.DropTable(
                name: "ClaimRewardCarreerRoadEvents");

            migrationBuilder.DropTable(
                name: "ClaimRewardDailyLoginEvents");

            migrationBuilder.DropTable(
                name: "ClaimRewardDailyVideoEvents");

            // ClientDeviceEvents and DeviceInfoEvents are separate tables, so each needs its own
            // drop.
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

            // Each name is used exactly as written, including letter case, and becomes a DROP
            // TABLE statement for that identifier.
            migrationBuilder.DropTable(
                name: "GDPRCloseEvents");

            migrationBuilder.DropTable(
                name: "GDPRShowEvents");

            migrationBuilder.DropTable(
                name: "GeneralAnalyticsEvents");

            migrationBuilder.DropTable(
                name: "GetCareerXPEvents");

            migrationBuilder.DropTable(
                name: "IngameTutorialEvents");

            migrationBuilder.DropTable(
                name: "InitializeMainMenuSceneEvents");

            migrationBuilder.DropTable(
                name: "LoggedInInTutorialEvents");

            // LoginEventEvents, LoginEvents and LoginEvtEvents are three distinct tables. Changing
            // one string here without a matching table name makes that drop fail when the rollback
            // runs.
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

            // MenuTutoralEvents and MenuTutorialWithStepsEvents are two different tables. The
            // spelling of each string must stay exactly as it is for the drop to reach its table.
            migrationBuilder.DropTable(
                name: "MenuTutoralEvents");

            migrationBuilder.DropTable(
                name: "MenuTutorialWithStepsEvents");

            migrationBuilder.DropTable(
                name: "NetworkDataReports");

            migrationBuilder.DropTable(
                name: "NewUserEvents");

            migrationBuilder.DropTable(
                name: "OnApplicationFocusEvents");

            migrationBuilder.DropTable(
                name: "OnApplicationPauseEvents");

            migrationBuilder.DropTable(
                name: "OnApplicationQuitEvents");

            // PlayerLoadoutEventEvents and PlayerLoadoutEvents are likewise two tables with
            // near-identical names.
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

            // SingularEvents and SingularNetworkReportsLogs are dropped independently of each
            // other.
            migrationBuilder.DropTable(
                name: "SingularEvents");

            migrationBuilder.DropTable(
                name: "SingularNetworkReportsLogs");

            migrationBuilder.DropTable(
                name: "StartMatchEvents");

            // The builder records these operations and they execute in the order listed. If one
            // drop fails, the statements after it do not run, and whether earlier drops are undone
            // depends on the provider's transaction handling.
            migrationBuilder.DropTable(
                name: "TutoriallsNeededEvents");
        }
    }
}
