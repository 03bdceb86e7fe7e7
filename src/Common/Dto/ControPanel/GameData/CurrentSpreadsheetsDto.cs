/*
 * Settable record pairing a version and spreadsheet id with a localization flag.
 */
namespace Common.Dto.ControPanel.GameData
{
    public class CurrentSpreadsheetsDto
    {
        public string Version { get; set; }
        public bool IsLocalization { get; set; }
        public string SpreadsheetId { get; set; }
    }
}
