/*
 * One player's result in one session. It holds session, event, setup and team ids with the team
 * score, date, player, character and country. Earnings per currency are decimals, and XP, kills
 * and placement are ints. Flags show whether energy was used or the player quit.
 */
using System;

namespace Common.Dto.ControPanel.Reports
{
    public class SessionsStats
    {
        public string SessionId { get; set; }
        public string EventId { get; set; }
        public string EventSetupId { get; set; }
        public string Team { get; set; }
        public decimal TeamScore { get; set; }
        public DateTime Date { get; set; }
        public string PlayerId { get; set; }
        public string CharacterId { get; set; }
        public string Country { get; set; }
        public decimal ShardsEarned { get; set; }
        public decimal CrownsEarned { get; set; }
        public decimal CantinaKeyEarned { get; set; }
        public decimal PremiumKeyEarned { get; set; }
        public int XPEarned { get; set; }
        public int Kills { get; set; }
        public int Placement { get; set; }
        public bool UsedEnergy { get; set; }
        public bool HasQuitted { get; set; }
        /// <summary>
        /// QuitReason is a free-form string kept next to the HasQuitted flag.
        /// </summary>
        public string QuitReason { get; set; }
    }
}
