/*
 * Item conversion response. Each ItemConversion pairs a from item and a to item with a reason id,
 * and the inventory changes come alongside.
 */
namespace Common.Dto;

public class ConvertGameItemsResponse : BaseResponse
{
    public List<ItemConversion> ItemConversions { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

public class ItemConversion
{
    public string ReasonId { get; set; }
    public ItemAmount FromItem { get; set; }
    public ItemAmount ToItem { get; set; }
}
