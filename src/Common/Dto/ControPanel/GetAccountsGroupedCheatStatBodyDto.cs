/*
 * Request body for grouped cheat statistics: a date window, filter and ordering strings, optional
 * skip/top paging and optional cheat flags.
 */
using System;

namespace Common.Dto.ControPanel;

public class GetAccountsGroupedCheatStatBodyDto
{
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
    public string Filter { get; set; }
    public string OrderBy { get; set; }
    public int? Skip { get; set; }
    public int? Top { get; set; }
    public CheatFlagsEnum? SelectedIncludingCheatFlags { get; set; }
}
