/*
 * Request body for grouped report statistics: a date window, filter and ordering strings, optional
 * skip/top paging and selected report type names.
 */
using System;
using System.Collections.Generic;

namespace Common.Dto.ControPanel;

public class GetAccountsGroupedReportedStatBodyDto
{
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
    public string Filter { get; set; }
    public string OrderBy { get; set; }
    public int? Skip { get; set; }
    public int? Top { get; set; }
    public List<string> SelectedEnumReportType { get; set; }
}
