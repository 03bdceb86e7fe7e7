/*
 * Response listing the user's game items with their quantities.
 */
namespace Common.Dto
{
    public class GetUserGameItemsResponse : BaseResponse
    {
        public List<ItemAmount> Items { get; set; }
    }
}
