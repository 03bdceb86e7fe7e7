/*
 * Mutable holder for a version string, a source string and a dictionary of tables keyed by string.
 */
using System.Collections.Generic;

namespace Common.Dto.ControPanel.GameData
{
    public class CreateOrUpdateVersionTablesDto
    {
        public string Version { get; set; }

        public string Source { get; set; }
        public Dictionary<string, string> Tables { get; set; }
    }
}
