/*
 * Per-account report row: a nickname followed by totals. NftCount, MaxNftLevel and BundlesUsed are
 * ints, and every other total is a decimal. Numbered groups such as XPCard1Apply to XPCard3Apply,
 * ShardsTopUp1 to ShardsTopUp6 and EnergyPack1 to EnergyPack3 keep one column per numbered variant
 * rather than a collection. A reader must therefore add a property to track a new variant.
 */
namespace Common.Dto.ControPanel.Reports
{
    public class AccountStats
    {
        public string Nickname { get; set; }
        public int NftCount { get; set; }
        public int MaxNftLevel { get; set; }
        public decimal CrownsSpent { get; set; }
        public decimal CantinaKeys { get; set; }
        public decimal PremiumKeys { get; set; }
        public decimal ShardsSpent { get; set; }
        public int BundlesUsed { get; set; }
        public decimal XPCard1Apply { get; set; }
        public decimal XPCard2Apply { get; set; }
        public decimal XPCard3Apply { get; set; }
        public decimal CrownsRewarded { get; set; }
        public decimal ShardsRewarded { get; set; }
        public decimal CantinaBoxes { get; set; }
        public decimal PremiumBoxes { get; set; }
        public decimal BoosterBoxes { get; set; }
        /// <summary>
        /// The DailyShopXPCard and BundleXPCard columns are numbered 1 to 3, matching the
        /// XPCard*Apply columns above.
        /// </summary>
        public decimal DailyShopXPCard1 { get; set; }
        public decimal DailyShopXPCard2 { get; set; }
        public decimal DailyShopXPCard3 { get; set; }
        public decimal UpgradeItems { get; set; }
        public decimal EvolveItems { get; set; }
        /// <summary>
        /// The six ShardsTopUp columns are separate decimals, so a total across them has to be
        /// summed by the reader.
        /// </summary>
        public decimal ShardsTopUp1 { get; set; }
        public decimal ShardsTopUp2 { get; set; }
        public decimal ShardsTopUp3 { get; set; }
        public decimal ShardsTopUp4 { get; set; }
        public decimal ShardsTopUp5 { get; set; }
        public decimal ShardsTopUp6 { get; set; }
        public decimal EnergyPack1 { get; set; }
        public decimal EnergyPack2 { get; set; }
        public decimal EnergyPack3 { get; set; }
        public decimal BundleXPCard1 { get; set; }
        public decimal BundleXPCard2 { get; set; }
        public decimal BundleXPCard3 { get; set; }
        public decimal ShardsBundleRewarded { get; set; }
        public decimal UpgradeItemsBundle { get; set; }
    }
}
