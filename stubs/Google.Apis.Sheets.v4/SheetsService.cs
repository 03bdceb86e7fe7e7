// Stand-in for the Google Sheets API v4 client library, which no package registry serves; keeps
// sheet values in memory instead of calling Google. Written from this repository's callers.

using Google.Apis.Services;

namespace Google.Apis.Sheets.v4;

/// <summary>
/// Entry point of the Sheets API. Every instance in the process reads and writes the same
/// in-memory spreadsheets, so values written through one instance are visible through another.
/// </summary>
public class SheetsService
{
    /// <summary>OAuth scopes of the Sheets API.</summary>
    public static class Scope
    {
        /// <summary>Read and write access to spreadsheets.</summary>
        public const string Spreadsheets = "https://www.googleapis.com/auth/spreadsheets";
    }

    /// <param name="initializer">
    /// Client settings (credential, application name). Kept for the call shape only: the
    /// in-memory store needs no credential.
    /// </param>
    /// <exception cref="ArgumentNullException"><paramref name="initializer"/> is null.</exception>
    public SheetsService(BaseClientService.Initializer initializer)
    {
        ArgumentNullException.ThrowIfNull(initializer);
        Spreadsheets = new SpreadsheetsResource();
    }

    /// <summary>The spreadsheets resource.</summary>
    public SpreadsheetsResource Spreadsheets { get; }
}
