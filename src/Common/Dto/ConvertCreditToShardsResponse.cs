/*
 * Credit-to-shard conversion response carrying the resulting inventory delta.
 */
namespace Common.Dto
{
    public class ConvertCreditToShardsResponse : BaseResponse
    {
        public List<ItemAmount> InventoryDelta { get; set; }
    }
}
