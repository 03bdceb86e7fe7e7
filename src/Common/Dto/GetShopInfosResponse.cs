/*
 * Response listing per-player shop purchase records.
 */
namespace Common.Dto
{
    public class GetShopInfosResponse : BaseResponse
    {
        public List<ShopInfoCloudData> ShopInfos { get; set; }
    }
}
