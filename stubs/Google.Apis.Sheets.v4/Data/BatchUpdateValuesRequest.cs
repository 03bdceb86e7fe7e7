// Stand-in for the Google Sheets API v4 client library, which no package registry serves; keeps
// sheet values in memory instead of calling Google. Written from this repository's callers.

namespace Google.Apis.Sheets.v4.Data;

/// <summary>Body of a batch update: several value ranges written in one request.</summary>
public class BatchUpdateValuesRequest
{
    /// <summary>The value ranges to write, each at its own Range.</summary>
    public IList<ValueRange> Data { get; set; }

    /// <summary>How input is interpreted: "USER_ENTERED" or "RAW" (required). Values are stored as given either way.</summary>
    public string ValueInputOption { get; set; }
}
