/*
 * Response listing the bundle purchase records.
 */
namespace Common.Dto
{
    public class GetBundleInfosResponse : BaseResponse
    {
        public List<BundleInfoCloudData> BundleInfos { get; set; }
    }
}
