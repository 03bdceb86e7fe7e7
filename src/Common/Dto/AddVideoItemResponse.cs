/*
 * Request and response for an item granted through a video; the response adds an inventory delta
 * and ad placement to the BaseResponse error fields.
 */
namespace Common.Dto
{
    public class AddVideoItemResponse : BaseResponse
    {
        public List<ItemAmount> InventoryDelta { get; set; }
        public AdPlacementCloudData AdPlacement { get; set; }
    }

    public class AddVideoItemRequest
    {
        public string ItemId { get; set; }
        public string Placement { get; set; }
    }
}
