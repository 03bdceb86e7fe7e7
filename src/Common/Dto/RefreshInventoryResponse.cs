/*
 * Response carrying the refreshed inventory as item amounts.
 */
namespace Common.Dto
{
    public class RefreshInventoryResponse : BaseResponse
    {
        public IEnumerable<ItemAmount> Inventory { get; set; }
    }
}
