/*
 * Per-user acquisition row. It holds registration date and device, attribution fields (partner,
 * media source, channel, campaign, ad set, ad and site ids), first login and first play times, and
 * borrower, NFT-owner and payer flags. ToExpandable copies each property into a string-keyed
 * dictionary under a key equal to its property name. Callers can then handle the row as a dynamic
 * key/value set.
 */
using System;
using System.Collections.Generic;

namespace Common.Dto.ControPanel.Reports
{
    public class PerformanceStats
    {
        public string UserId { get; set; }
        public DateTime RegistrationDate { get; set; }
        public string RegistrationDevice { get; set; }
        public string Partner { get; set; }
        public string MediaSource { get; set; }
        public string Channel { get; set; }
        public string Campaign { get; set; }
        public string CampaignId { get; set; }
        public string Adset { get; set; }
        public string AdsetId { get; set; }
        public string AdId { get; set; }
        public string SiteId { get; set; }
        public DateTime FirstGameLogin { get; set; }
        public DateTime FirstGamePlayed { get; set; }
        public bool IsBorrower { get; set; }
        public bool IsNftOwner { get; set; }
        public bool IsPayer { get; set; }

        /// <summary>
        /// Writing through the indexer adds or overwrites keys without throwing, so filling the
        /// same dictionary twice leaves the later values. DateTime and bool values are boxed as
        /// object.
        /// </summary>
        public void ToExpandable(IDictionary<string, object> exp)
        {
            exp["UserId"] = UserId;
            exp["RegistrationDate"] = RegistrationDate;
            exp["RegistrationDevice"] = RegistrationDevice;
            exp["Partner"] = Partner;
            exp["MediaSource"] = MediaSource;
            exp["Channel"] = Channel;
            exp["Campaign"] = Campaign;
            exp["CampaignId"] = CampaignId;
            exp["Adset"] = Adset;
            exp["AdsetId"] = AdsetId;
            exp["AdId"] = AdId;
            exp["SiteId"] = SiteId;
            exp["FirstGameLogin"] = FirstGameLogin;
            exp["FirstGamePlayed"] = FirstGamePlayed;
            exp["IsBorrower"] = IsBorrower;
            exp["IsNftOwner"] = IsNftOwner;
            exp["IsPayer"] = IsPayer;
        }
    }
}
