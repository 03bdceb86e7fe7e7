/*
 * Pair of a receipt string and its product id, with lowercase property names.
 */
namespace Common.Data.Entities;

public class ReceiptData
{
    public string receipt { get; set; }
    public string productID { get; set; }
}
