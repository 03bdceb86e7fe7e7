// Stand-in for the Google Sheets API v4 client library, which no package registry serves; keeps
// sheet values in memory instead of calling Google. Written from this repository's callers.

namespace Google.Apis.Sheets.v4.Data;

/// <summary>Body of a clear request; it has no fields.</summary>
public class ClearValuesRequest
{
}
