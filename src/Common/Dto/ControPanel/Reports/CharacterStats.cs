/*
 * Per-character report row. It combines owner, NFT flag, rarity, level and XP with counts of
 * sessions, rewards, XP cards and energy packs. Kills, Deaths, FFAWins and FFALosses are nullable
 * ints, so a row can lack them. Every other counter is a plain int that defaults to zero.
 */
using System;

namespace Common.Dto.ControPanel.Reports
{
    public class CharacterStats
    {
        public string AccountId { get; set; }
        public string Nickname { get; set; }
        public string CharacterId { get; set; }
        public bool IsNFT { get; set; }
        public string Rarity { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// XP is a decimal here, while Level and the counters are ints.
        /// </summary>
        public decimal XP { get; set; }
        public DateTime LastSessionTime { get; set; }
        public int SessionsWithEnergy { get; set; }
        public int SessionsWithoutEnergy { get; set; }
        public int ShardsRewarded { get; set; }
        public int CrownsRewarded { get; set; }
        public int CantinaKeysRewarded { get; set; }
        public int PremiumKeysRewarded { get; set; }
        public int? Kills { get; set; }
        public int? Deaths { get; set; }
        public int? FFAWins { get; set; }
        public int? FFALosses { get; set; }
        public int XPCards1 { get; set; }
        public int XPCards2 { get; set; }
        public int XPCards3 { get; set; }
        public int EnergyPacks1 { get; set; }
        public int EnergyPacks2 { get; set; }
        public int EnergyPacks3 { get; set; }
    }
}
