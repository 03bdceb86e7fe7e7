/*
 * Pairs a date window with an integer count and an integer amount for that window.
 */
using System;

namespace Common.Dto.ControPanel;

public class DateRangeAmountAndCount
{
    public DateTime dateFrom { get; set; }
    public DateTime dateTo { get; set; }
    public int count { get; set; }
    public int amount { get; set; }
    
}
