/*
 * Per-account marketing row: email, nickname, registration date, flags for cantina login and play,
 * NFT ownership and borrowing, and decimal career points.
 */
using System;

namespace Common.Dto.ControPanel.Reports
{
    public class MarketingStats
    {
        public string AccountId { get; set; }
        public string Email { get; set; }
        public string Nickname { get; set; }
        public DateTime VerkoRegisteredDate { get; set; }
        public bool CantinaLogged { get; set; }
        public bool CantinaPlayed { get; set; }
        public decimal CareerPoints { get; set; }
        public bool HasNFT { get; set; }
        public bool HasBorrow { get; set; }
    }
}
