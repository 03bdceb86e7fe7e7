// Stand-in for the Google Sheets API v4 client library, which no package registry serves; keeps
// sheet values in memory instead of calling Google. Written from this repository's callers.

using System.Text;
using System.Text.RegularExpressions;

namespace Google.Apis.Sheets.v4;

/// <summary>
/// A parsed A1-notation range: a sheet name and an inclusive block of 1-based rows and columns,
/// whose end may be open (<see cref="Unbounded"/>).
/// </summary>
internal sealed class A1Range
{
    internal const int Unbounded = int.MaxValue;

    // Column letters (up to ZZZ) and/or a row number, each optionally marked absolute with '$'.
    private static readonly Regex CellPattern = new(@"^\$?(?<col>[A-Za-z]{0,3})\$?(?<row>[0-9]{0,8})$", RegexOptions.CultureInvariant);

    private A1Range(string text, string sheetName, int startRow, int startColumn, int endRow, int endColumn)
    {
        Text = text;
        SheetName = sheetName;
        StartRow = startRow;
        StartColumn = startColumn;
        EndRow = endRow;
        EndColumn = endColumn;
    }

    internal string Text { get; }
    internal string SheetName { get; }
    internal int StartRow { get; }
    internal int StartColumn { get; }
    internal int EndRow { get; }
    internal int EndColumn { get; }

    internal bool Contains(int row, int column)
    {
        return row >= StartRow && row <= EndRow && column >= StartColumn && column <= EndColumn;
    }

    /// <summary>
    /// Parses "Sheet1", "Sheet1!A1", "Sheet1!A1:F10", "Sheet1!A3:T" (open rows), "Sheet1!A:T"
    /// (whole columns), "Sheet1!3:5" (whole rows) and quoted names such as "'My ''sheet'''!B2".
    /// Text without '!' is taken as a sheet name, meaning the whole sheet.
    /// </summary>
    /// <exception cref="GoogleApiException">The text is not a range.</exception>
    internal static A1Range Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            throw SheetStore.BadRequest("Unable to parse range: the range is empty");
        }

        string sheetName;
        string cells;
        if (text[0] == '\'')
        {
            (sheetName, cells) = SplitQuotedSheetName(text);
        }
        else
        {
            int bang = text.LastIndexOf('!');
            sheetName = bang < 0 ? text : text.Substring(0, bang);
            cells = bang < 0 ? null : text.Substring(bang + 1);
        }

        if (sheetName.Length == 0)
        {
            throw Unparsable(text);
        }

        if (cells == null)
        {
            return new A1Range(text, sheetName, 1, 1, Unbounded, Unbounded);
        }

        string[] parts = cells.Split(':');
        if (parts.Length > 2)
        {
            throw Unparsable(text);
        }

        var (firstColumn, firstRow) = ParseCell(parts[0], text);
        if (parts.Length == 1)
        {
            // A single cell, a single whole column ("A") or a single whole row ("3").
            return new A1Range(text, sheetName,
                firstRow ?? 1, firstColumn ?? 1,
                firstRow ?? Unbounded, firstColumn ?? Unbounded);
        }

        var (lastColumn, lastRow) = ParseCell(parts[1], text);
        int startRow = firstRow ?? 1;
        int startColumn = firstColumn ?? 1;
        int endRow = lastRow ?? Unbounded;
        int endColumn = lastColumn ?? Unbounded;

        // "B5:A1" names the same block as "A1:B5".
        if (startRow > endRow)
        {
            (startRow, endRow) = (endRow, startRow);
        }

        if (startColumn > endColumn)
        {
            (startColumn, endColumn) = (endColumn, startColumn);
        }

        return new A1Range(text, sheetName, startRow, startColumn, endRow, endColumn);
    }

    /// <summary>Column number to letters: 1 → "A", 27 → "AA".</summary>
    internal static string ColumnLetters(int column)
    {
        var letters = new StringBuilder();
        while (column > 0)
        {
            int remainder = (column - 1) % 26;
            letters.Insert(0, (char)('A' + remainder));
            column = (column - 1) / 26;
        }

        return letters.ToString();
    }

    private static (string SheetName, string Cells) SplitQuotedSheetName(string text)
    {
        // A quoted name ends at a single quote; two quotes in a row stand for one quote.
        var name = new StringBuilder();
        int i = 1;
        while (true)
        {
            if (i >= text.Length)
            {
                throw Unparsable(text);
            }

            if (text[i] == '\'')
            {
                if (i + 1 < text.Length && text[i + 1] == '\'')
                {
                    name.Append('\'');
                    i += 2;
                    continue;
                }

                i++;
                break;
            }

            name.Append(text[i]);
            i++;
        }

        if (i == text.Length)
        {
            return (name.ToString(), null);
        }

        if (text[i] != '!')
        {
            throw Unparsable(text);
        }

        return (name.ToString(), text.Substring(i + 1));
    }

    private static (int? Column, int? Row) ParseCell(string cell, string text)
    {
        Match match = CellPattern.Match(cell);
        string columnText = match.Success ? match.Groups["col"].Value : "";
        string rowText = match.Success ? match.Groups["row"].Value : "";
        if (columnText.Length == 0 && rowText.Length == 0)
        {
            throw Unparsable(text);
        }

        int? column = null;
        if (columnText.Length > 0)
        {
            int value = 0;
            foreach (char letter in columnText.ToUpperInvariant())
            {
                value = value * 26 + (letter - 'A' + 1);
            }

            column = value;
        }

        int? row = null;
        if (rowText.Length > 0)
        {
            int value = int.Parse(rowText, System.Globalization.CultureInfo.InvariantCulture);
            if (value < 1)
            {
                throw Unparsable(text);
            }

            row = value;
        }

        return (column, row);
    }

    private static GoogleApiException Unparsable(string text)
    {
        return SheetStore.BadRequest($"Unable to parse range: {text}");
    }
}
