/*
 * Stores one game data Value by Key and Version, with source and current spreadsheet ids, an
 * IsModified flag, and UtcModified and UtcUpdatedBySource times.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities;

public class GameData
{
    public string Key { get; set; }
    public string Value { get; set; }
    public string Version { get; set; }
    public string? SourceSpreadsheetId { get; set; }
    public string? CurrentSpreadsheetId { get; set; }
    public bool IsModified { get; set; }
    public DateTime UtcModified { get; set; }
    public DateTime UtcUpdatedBySource { get; set; }
}
