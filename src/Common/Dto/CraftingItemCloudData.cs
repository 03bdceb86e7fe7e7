/*
 * Crafting record: numeric id, owning account, item id and end time.
 */
namespace Common.Dto
{
    public class CraftingItemCloudData
    {
        public long ID { get; set; }
        public string AccountId { get; set; }
        public string ItemId { get; set; }
        public DateTime EndTime { get; set; }
    }
}
