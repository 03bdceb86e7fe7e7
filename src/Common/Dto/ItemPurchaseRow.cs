/*
 * A single purchase entry that pairs an item string with the time of purchase.
 */
using System;

namespace Common.Dto;

public class ItemPurchaseRow
{
    public string Item { get; set; }
    public DateTime Date { get; set; }
}
