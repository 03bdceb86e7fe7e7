// Stand-in for the Google Sheets API v4 client library, which no package registry serves; keeps
// sheet values in memory instead of calling Google. Written from this repository's callers.

using Google.Apis.Sheets.v4.Data;

namespace Google.Apis.Sheets.v4;

/// <summary>The "spreadsheets" resource.</summary>
public class SpreadsheetsResource
{
    internal SpreadsheetsResource()
    {
        Values = new ValuesResource();
    }

    /// <summary>The "values" sub-resource: reads and writes cell values.</summary>
    public ValuesResource Values { get; }

    /// <summary>The "spreadsheets.values" resource.</summary>
    public class ValuesResource
    {
        internal ValuesResource()
        {
        }

        /// <summary>
        /// Builds a request that empties every cell of <paramref name="range"/>. The body has no
        /// fields and may be null.
        /// </summary>
        public ClearRequest Clear(ClearValuesRequest body, string spreadsheetId, string range)
        {
            return new ClearRequest(spreadsheetId, range);
        }

        /// <summary>
        /// Builds a request that writes the rows of <paramref name="body"/> below the last
        /// non-empty row found in <paramref name="range"/>.
        /// </summary>
        public AppendRequest Append(ValueRange body, string spreadsheetId, string range)
        {
            return new AppendRequest(body, spreadsheetId, range);
        }

        /// <summary>Builds a request that reads the values of <paramref name="range"/>.</summary>
        public GetRequest Get(string spreadsheetId, string range)
        {
            return new GetRequest(spreadsheetId, range);
        }

        /// <summary>Builds a request that writes each value range of <paramref name="body"/> at its own range.</summary>
        public BatchUpdateRequest BatchUpdate(BatchUpdateValuesRequest body, string spreadsheetId)
        {
            return new BatchUpdateRequest(body, spreadsheetId);
        }

        /// <summary>Empties a range. Formatting does not exist in this store, only values.</summary>
        public class ClearRequest
        {
            private readonly string spreadsheetId;
            private readonly string range;

            internal ClearRequest(string spreadsheetId, string range)
            {
                this.spreadsheetId = spreadsheetId;
                this.range = range;
            }

            /// <exception cref="GoogleApiException">The spreadsheet id is missing or the range does not parse.</exception>
            public void Execute()
            {
                SheetStore.Clear(spreadsheetId, A1Range.Parse(range));
            }
        }

        /// <summary>Appends rows to a sheet.</summary>
        public class AppendRequest
        {
            private readonly ValueRange body;
            private readonly string spreadsheetId;
            private readonly string range;

            internal AppendRequest(ValueRange body, string spreadsheetId, string range)
            {
                this.body = body;
                this.spreadsheetId = spreadsheetId;
                this.range = range;
            }

            /// <summary>How input is interpreted.</summary>
            public enum ValueInputOptionEnum
            {
                /// <summary>
                /// As if typed by a user. This store keeps every value as given (a string that
                /// looks like a number stays a string).
                /// </summary>
                USERENTERED,
            }

            /// <summary>Required; the request fails when it is not set.</summary>
            public ValueInputOptionEnum? ValueInputOption { get; set; }

            /// <summary>
            /// Writes the rows of the body starting in the first column of the range, on the row
            /// after the last row of the range that has a non-empty cell within the range's
            /// columns (or on the range's first row when it has none). A null value leaves its
            /// cell unchanged; an empty string empties it.
            /// </summary>
            /// <exception cref="GoogleApiException">
            /// ValueInputOption is not set, the body or spreadsheet id is missing, or the range does
            /// not parse.
            /// </exception>
            public void Execute()
            {
                if (ValueInputOption == null)
                {
                    throw SheetStore.BadRequest("'valueInputOption' is required but not specified");
                }

                if (body == null)
                {
                    throw SheetStore.BadRequest("The request body is required");
                }

                SheetStore.Append(spreadsheetId, A1Range.Parse(range), body.Values);
            }
        }

        /// <summary>Reads the values of a range.</summary>
        public class GetRequest
        {
            private readonly string spreadsheetId;
            private readonly string range;

            internal GetRequest(string spreadsheetId, string range)
            {
                this.spreadsheetId = spreadsheetId;
                this.range = range;
            }

            /// <summary>How values are rendered.</summary>
            public enum ValueRenderOptionEnum
            {
                /// <summary>Values as stored, without display formatting.</summary>
                UNFORMATTEDVALUE,
            }

            /// <summary>How dates and times are rendered.</summary>
            public enum DateTimeRenderOptionEnum
            {
                /// <summary>Dates as the strings they were written as.</summary>
                FORMATTEDSTRING,
            }

            /// <summary>
            /// Accepted for the call shape. This store formats nothing, so every value comes back
            /// exactly as it was written, whatever the option.
            /// </summary>
            public ValueRenderOptionEnum? ValueRenderOption { get; set; }

            /// <summary>Accepted for the call shape; see <see cref="ValueRenderOption"/>.</summary>
            public DateTimeRenderOptionEnum? DateTimeRenderOption { get; set; }

            /// <summary>
            /// Returns the rows of the range from its first row to its last row that has a
            /// non-empty cell. Each row runs from the range's first column to its last non-empty
            /// cell; empty cells inside a row are empty strings, and an empty row is an empty list.
            /// Values is null when the range holds nothing. A sheet never written reads as empty.
            /// </summary>
            /// <exception cref="GoogleApiException">The spreadsheet id is missing or the range does not parse.</exception>
            public ValueRange Execute()
            {
                return new ValueRange
                {
                    Range = range,
                    Values = SheetStore.Get(spreadsheetId, A1Range.Parse(range)),
                };
            }
        }

        /// <summary>Writes several value ranges in one request.</summary>
        public class BatchUpdateRequest
        {
            private readonly BatchUpdateValuesRequest body;
            private readonly string spreadsheetId;

            internal BatchUpdateRequest(BatchUpdateValuesRequest body, string spreadsheetId)
            {
                this.body = body;
                this.spreadsheetId = spreadsheetId;
            }

            /// <summary>
            /// Writes each value range of the body starting at the top-left cell of its range.
            /// All ranges are checked before anything is written, so a failing request changes
            /// nothing. A null value leaves its cell unchanged; an empty string empties it.
            /// </summary>
            /// <exception cref="GoogleApiException">
            /// The body or spreadsheet id is missing, ValueInputOption is not "RAW" or
            /// "USER_ENTERED", a range is missing or does not parse, or values do not fit their range.
            /// </exception>
            public void Execute()
            {
                if (body == null)
                {
                    throw SheetStore.BadRequest("The request body is required");
                }

                if (body.ValueInputOption != "USER_ENTERED" && body.ValueInputOption != "RAW")
                {
                    throw SheetStore.BadRequest($"Invalid valueInputOption: '{body.ValueInputOption}'");
                }

                var writes = new List<(A1Range Range, IList<IList<object>> Values)>();
                foreach (var valueRange in body.Data ?? new List<ValueRange>())
                {
                    if (valueRange == null)
                    {
                        continue;
                    }

                    writes.Add((A1Range.Parse(valueRange.Range), valueRange.Values));
                }

                SheetStore.Write(spreadsheetId, writes);
            }
        }
    }
}
