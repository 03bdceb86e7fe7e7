// Stand-in for the Google Sheets API v4 client library, which no package registry serves; keeps
// sheet values in memory instead of calling Google. Written from this repository's callers.

namespace Google.Apis.Sheets.v4.Data;

/// <summary>Values of a range of cells, row by row.</summary>
public class ValueRange
{
    /// <summary>The range in A1 notation, e.g. "Sheet1!A1:F" or "Sheet1".</summary>
    public string Range { get; set; }

    /// <summary>The rows; each inner list is one row's cells from the range's first column on.</summary>
    public IList<IList<object>> Values { get; set; }
}
