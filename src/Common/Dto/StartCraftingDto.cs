/*
 * Crafting start request: item id, platform and an instant flag.
 */
namespace Common.Dto
{
    public class StartCraftingDto
    {
        public string ItemId { get; set; }
        public string Platform { get; set; }
        public bool Instant { get; set; }
    }
}
