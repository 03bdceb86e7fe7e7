/*
 * A gadget info row: up to three optional numeric params, a cooldown, crafting price, instant
 * price, time and reward pool IDs, and an enabled flag.
 */
namespace Common.Dto.GameData;

public class Gadgets
{
    public class Info : IGameData
    {
        public const string TableName = "Gadgets.Info";
        public string ItemID { get; set; }
        public decimal? Param1 { get; set; }
        public decimal? Param2 { get; set; }
        public decimal? Param3 { get; set; }
        public decimal Cooldown { get; set; }
        public string CraftingPriceID { get; set; }
        public string CraftingInstantPriceID { get; set; }
        public decimal CraftingTime { get; set; }
        public string CraftingRewardPoolID { get; set; }
        public bool IsEnabled { get; set; }
    }
}
