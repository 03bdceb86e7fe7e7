/*
 * Asks for statistics of one report type for a set of account nicknames within a UTC date window.
 */
#nullable enable

using System;
using System.Collections.Generic;

namespace Common.Dto.ControPanel;

public class StatsRequest
{
    public EnumReportType ReportType { get; set; }
    public IEnumerable<string> AccountNicks { get; set; }
    public DateTime UtcDateFrom { get; set; }
    public DateTime UtcDateTo { get; set; }
}
