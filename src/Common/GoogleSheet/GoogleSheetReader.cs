/*
 * Serves named tables of string cells from a static in-memory dictionary and reads integers out of
 * them by label. GetSheet looks a table up by exact name. The two search methods then find a label
 * cell and parse the cell a fixed number of columns to its right. One takes the first match only;
 * the other takes the unbroken run of rows that repeat the label in the same column. Callers must
 * pass the offset that matches each sheet's layout, since nothing in the data records it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Common.GoogleSheet;

internal class GoogleSheetReader
{
    /// <summary>
    /// Keyed by exact, case-sensitive sheet name. Each Character sheet has an Account twin with
    /// identical rows. In the first pair each row is a label followed directly by its value, read
    /// with offset 1. The 1v1 and FFA rows put the value four cells after the label, and the TDM
    /// rows five. The offset a caller passes must match these layouts.
    /// </summary>
    private static readonly Dictionary<string, GoogleSheet> namesAndSheets = new()
    {
        {
            "Rewards for Character",
            new GoogleSheet
            {
                rows = new List<GoogleSheet.Row>
                {
                    new GoogleSheet.Row
                    {
                        // Label at index 0 and integer text at index 1, so searching "first blood"
                        // with offset 1 parses "400" into 400.
                        columns = new List<string>
                        {
                            "first blood",
                            "400"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "match finish",
                            "480"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "kill",
                            "10"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "assist",
                            "2"
                        }
                    }
                }
            }
        },
        {
            "Rewards for Account",
            new GoogleSheet
            {
                rows = new List<GoogleSheet.Row>
                {
                    new GoogleSheet.Row
                    {
                        // Same rows as the Character sheet above, but built as separate objects,
                        // so changing one sheet leaves the other as it is.
                        columns = new List<string>
                        {
                            "first blood",
                            "400"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "match finish",
                            "480"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "kill",
                            "10"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "assist",
                            "2"
                        }
                    }
                }
            }
        },
        {
            "Rewards for Character (1v1)",
            new GoogleSheet
            {
                rows = new List<GoogleSheet.Row>
                {
                    new GoogleSheet.Row
                    {
                        // The label is at index 0 and the value at index 4, so it is read with
                        // offset 4 and yields 1000.
                        columns = new List<string>
                        {
                            "1v1",
                            "",
                            "",
                            "",
                            "1000"
                        }
                    }
                }
            }
        },
        {
            "Rewards for Account (1v1)",
            new GoogleSheet
            {
                rows = new List<GoogleSheet.Row>
                {
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "1v1",
                            "",
                            "",
                            "",
                            "1000"
                        }
                    }
                }
            }
        },
        {
            "Rewards for Character (TDM)",
            new GoogleSheet
            {
                rows = new List<GoogleSheet.Row>
                {
                    new GoogleSheet.Row
                    {
                        // Four rows share the label TDM in column 0, so FindAllIntValues with
                        // offset 5 returns them in row order as [1300, 1000, 500, 0]. Reordering
                        // these rows, or putting a different row between them, changes that list.
                        columns = new List<string>
                        {
                            "TDM",
                            "",
                            "",
                            "",
                            "",
                            "1300"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "TDM",
                            "",
                            "",
                            "",
                            "",
                            "1000"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "TDM",
                            "",
                            "",
                            "",
                            "",
                            "500"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "TDM",
                            "",
                            "",
                            "",
                            "",
                            "0"
                        }
                    }
                }
            }
        },
        {
            "Rewards for Account (TDM)",
            new GoogleSheet
            {
                rows = new List<GoogleSheet.Row>
                {
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "TDM",
                            "",
                            "",
                            "",
                            "",
                            "1300"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "TDM",
                            "",
                            "",
                            "",
                            "",
                            "1000"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "TDM",
                            "",
                            "",
                            "",
                            "",
                            "500"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "TDM",
                            "",
                            "",
                            "",
                            "",
                            "0"
                        }
                    }
                }
            }
        },
        {
            "Rewards for Character (FFA)",
            new GoogleSheet
            {
                rows = new List<GoogleSheet.Row>
                {
                    new GoogleSheet.Row
                    {
                        // Laid out like the TDM rows but with the value at index 4, matching the
                        // offset 4 used for FFA.
                        columns = new List<string>
                        {
                            "FFA",
                            "",
                            "",
                            "",
                            "1300"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "FFA",
                            "",
                            "",
                            "",
                            "1000"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "FFA",
                            "",
                            "",
                            "",
                            "500"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "FFA",
                            "",
                            "",
                            "",
                            "0"
                        }
                    }
                }
            }
        },
        {
            "Rewards for Account (FFA)",
            new GoogleSheet
            {
                rows = new List<GoogleSheet.Row>
                {
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "FFA",
                            "",
                            "",
                            "",
                            "1300"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "FFA",
                            "",
                            "",
                            "",
                            "1000"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "FFA",
                            "",
                            "",
                            "",
                            "500"
                        }
                    },
                    new GoogleSheet.Row
                    {
                        columns = new List<string>
                        {
                            "FFA",
                            "",
                            "",
                            "",
                            "0"
                        }
                    }
                }
            }
        }
    };

    /// <summary>
    /// Returns the instance stored in the dictionary rather than a copy, so changes to its rows are
    /// seen by every later caller. An unknown name throws KeyNotFoundException and a null name
    /// throws ArgumentNullException.
    /// </summary>
    public static GoogleSheet GetSheet(string name)
    {
        return namesAndSheets[name];
    }

    public class GoogleSheet
    {
        /// <summary>
        /// Rows are kept in top-to-bottom order, and both search methods depend on that order.
        /// </summary>
        public List<Row> rows = new();

        /// <summary>
        /// Scans rows in order and each row's cells left to right, stopping at the first cell equal
        /// to str under ordinal, case-sensitive comparison. It then parses the cell columnOffset
        /// places to the right: "assist" at index 0 with offset 1 gives int.Parse("2") = 2. A
        /// target index past the row's end throws ArgumentOutOfRangeException, and text that is not
        /// an integer throws FormatException.
        /// </summary>
        public int FindIntValueOnColumn(string str, int columnOffset)
        {
            foreach (var t in rows)
            {
                for (var j = 0; j < t.columns.Count; j++)
                {
                    // The offset is applied within the matched row only, so the value must sit in
                    // the same row as its label.
                    if (t.columns[j] == str) return int.Parse(t.columns[j + columnOffset]);
                }
            }

            // Reached only when no cell in any row equals str; the message carries the label that
            // was searched for.
            throw new Exception($"Could not find entry {str}");
        }

        /// <summary>
        /// Finds the first cell equal to str, then collects values from that row and from each
        /// directly following row whose cell in the same column also equals str. Collection stops
        /// at the first row that differs or at the end of the list, so matching rows after a gap
        /// are left out. Each row in the run must have its target cell present and holding an
        /// integer.
        /// </summary>
        internal List<int> FindAllIntValues(string str, int columnOffset)
        {
            var toReturn = new List<int>();
            for (var i = 0; i < rows.Count; i++)
            {
                for (var j = 0; j < rows[i].columns.Count; j++)
                {
                    if (rows[i].columns[j] != str) continue;
                    // Reuses i from the outer loop to walk down the run. The bounds check comes
                    // first, so the loop stops cleanly after the last row. For the TDM sheet j is
                    // 0 and i runs from 0 to 3, collecting four values. Every row reached must
                    // have at least j + 1 cells, or indexing it throws.
                    for (; rows.Count > i && rows[i].columns[j] == str; i++)
                    {
                        toReturn.Add(int.Parse(rows[i].columns[j + columnOffset]));
                    }
                    // Returns right after the first run, so the outer loops never resume with the
                    // advanced i.
                    return toReturn;
                }
            }

            // Thrown only when no cell in any row equals str, so a successful call never returns
            // an empty list.
            throw new Exception($"Could not find entry {str}");
        }

        /// <summary>
        /// A single sheet row, whose cell positions are the list indexes that the column offsets
        /// count from.
        /// </summary>
        public class Row
        {
            public List<string> columns = new();
        }
    }
}
