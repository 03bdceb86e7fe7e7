// Stand-in for the Google Sheets API v4 client library, which no package registry serves; keeps
// sheet values in memory instead of calling Google. Written from this repository's callers.

using System.Net;

namespace Google.Apis.Sheets.v4;

/// <summary>
/// The cell values of every spreadsheet, per spreadsheet id and sheet name, shared by the whole
/// process. Only non-empty cells are stored; a sheet exists as soon as anything names it.
/// </summary>
internal static class SheetStore
{
    private static readonly object Sync = new();

    // spreadsheet id → sheet name → (row, column) → value; rows and columns are 1-based.
    private static readonly Dictionary<string, Dictionary<string, Dictionary<(int Row, int Column), object>>> Spreadsheets =
        new(StringComparer.Ordinal);

    internal static GoogleApiException BadRequest(string message)
    {
        return new GoogleApiException("sheets", message) { HttpStatusCode = HttpStatusCode.BadRequest };
    }

    internal static void Clear(string spreadsheetId, A1Range range)
    {
        CheckSpreadsheetId(spreadsheetId);
        lock (Sync)
        {
            var sheet = FindSheet(spreadsheetId, range.SheetName, create: false);
            // A sheet that was never written is cleared as a no-op here, while the Sheets API
            // answers 400 when a range names a sheet the spreadsheet lacks.
            if (sheet == null)
            {
                return;
            }

            foreach (var key in sheet.Keys.Where(k => range.Contains(k.Row, k.Column)).ToList())
            {
                sheet.Remove(key);
            }
        }
    }

    internal static IList<IList<object>> Get(string spreadsheetId, A1Range range)
    {
        CheckSpreadsheetId(spreadsheetId);
        lock (Sync)
        {
            // An unknown sheet reads as empty, with null values, in this store; the Sheets API
            // answers 400 for it instead.
            var sheet = FindSheet(spreadsheetId, range.SheetName, create: false);
            if (sheet == null)
            {
                return null;
            }

            var rows = sheet.Where(cell => range.Contains(cell.Key.Row, cell.Key.Column))
                .GroupBy(cell => cell.Key.Row)
                .ToDictionary(group => group.Key, group => group.ToDictionary(cell => cell.Key.Column, cell => cell.Value));
            if (rows.Count == 0)
            {
                return null;
            }

            int lastRow = rows.Keys.Max();
            var values = new List<IList<object>>();
            for (int row = range.StartRow; row <= lastRow; row++)
            {
                var line = new List<object>();
                if (rows.TryGetValue(row, out var cells))
                {
                    int lastColumn = cells.Keys.Max();
                    for (int column = range.StartColumn; column <= lastColumn; column++)
                    {
                        line.Add(cells.TryGetValue(column, out var value) ? value : "");
                    }
                }

                values.Add(line);
            }

            return values;
        }
    }

    internal static void Append(string spreadsheetId, A1Range range, IList<IList<object>> values)
    {
        CheckSpreadsheetId(spreadsheetId);
        lock (Sync)
        {
            // Append and Write create any sheet they name, where the Sheets API rejects a write to
            // a missing sheet with 400.
            var sheet = FindSheet(spreadsheetId, range.SheetName, create: true);
            int lastUsedRow = range.StartRow - 1;
            foreach (var key in sheet.Keys)
            {
                if (range.Contains(key.Row, key.Column) && key.Row > lastUsedRow)
                {
                    lastUsedRow = key.Row;
                }
            }

            WriteBlock(sheet, lastUsedRow + 1, range.StartColumn, values);
        }
    }

    internal static void Write(string spreadsheetId, IList<(A1Range Range, IList<IList<object>> Values)> writes)
    {
        CheckSpreadsheetId(spreadsheetId);
        foreach (var (range, values) in writes)
        {
            CheckFits(range, values);
        }

        lock (Sync)
        {
            foreach (var (range, values) in writes)
            {
                WriteBlock(FindSheet(spreadsheetId, range.SheetName, create: true), range.StartRow, range.StartColumn, values);
            }
        }
    }

    private static void CheckFits(A1Range range, IList<IList<object>> values)
    {
        if (values == null)
        {
            return;
        }

        int lastRow = range.StartRow + values.Count - 1;
        if (values.Count > 0 && lastRow > range.EndRow)
        {
            throw BadRequest($"Requested writing within range [{range.Text}], but tried writing to row [{lastRow}]");
        }

        foreach (var row in values)
        {
            int count = row?.Count ?? 0;
            int lastColumn = range.StartColumn + count - 1;
            if (count > 0 && lastColumn > range.EndColumn)
            {
                throw BadRequest($"Requested writing within range [{range.Text}], but tried writing to column [{A1Range.ColumnLetters(lastColumn)}]");
            }
        }
    }

    // A null value leaves its cell as it is; an empty string empties it; anything else is stored as given.
    private static void WriteBlock(Dictionary<(int Row, int Column), object> sheet, int firstRow, int firstColumn, IList<IList<object>> values)
    {
        if (values == null)
        {
            return;
        }

        for (int i = 0; i < values.Count; i++)
        {
            var row = values[i];
            if (row == null)
            {
                continue;
            }

            for (int j = 0; j < row.Count; j++)
            {
                var key = (firstRow + i, firstColumn + j);
                switch (row[j])
                {
                    case null:
                        break;
                    case string text when text.Length == 0:
                        sheet.Remove(key);
                        break;
                    default:
                        sheet[key] = row[j];
                        break;
                }
            }
        }
    }

    private static Dictionary<(int Row, int Column), object> FindSheet(string spreadsheetId, string sheetName, bool create)
    {
        if (!Spreadsheets.TryGetValue(spreadsheetId, out var sheets))
        {
            if (!create)
            {
                return null;
            }

            sheets = new Dictionary<string, Dictionary<(int Row, int Column), object>>(StringComparer.Ordinal);
            Spreadsheets[spreadsheetId] = sheets;
        }

        if (!sheets.TryGetValue(sheetName, out var sheet))
        {
            if (!create)
            {
                return null;
            }

            sheet = new Dictionary<(int Row, int Column), object>();
            sheets[sheetName] = sheet;
        }

        return sheet;
    }

    private static void CheckSpreadsheetId(string spreadsheetId)
    {
        // Only a blank id fails here, and any other id is accepted as a spreadsheet; the Sheets
        // API answers 404 for an id that names no spreadsheet.
        if (string.IsNullOrWhiteSpace(spreadsheetId))
        {
            throw new GoogleApiException("sheets", "Requested entity was not found.") { HttpStatusCode = HttpStatusCode.NotFound };
        }
    }
}
