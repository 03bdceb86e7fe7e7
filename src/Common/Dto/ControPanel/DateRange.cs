/*
 * Struct pairing two DateTime bounds; it is copied on assignment and never null.
 */
using System;

namespace Common.Dto.ControPanel;

public struct DateRange
{
    public DateTime dateFrom { get; set; }
    public DateTime dateTo { get; set; }
}
