/*
 * Stores one event with tracker and FB campaign, ad set and ad identifiers and names, the raw
 * event JSON, its UTC timestamp, the Unity user ID, the platform and the event UUID.
 */
namespace Common.SingularContext
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class SingularEvent
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// IsOrganic is an int, not a bool, and its values are not constrained here.
        /// </summary>
        public int IsOrganic { get; set; }

        public string Network { get; set; }

        /// <summary>
        /// The identifier columns are non-nullable longs, so an identifier that is never set is
        /// saved as 0.
        /// </summary>
        public long Tracker_campaign_id { get; set; }

        public long Tracker_creative_id { get; set; }

        public string Tracker_creative_name { get; set; }

        public string Tracker_campaign_name { get; set; }

        public long FB_campaign_id { get; set; }

        public string FB_campaign_name { get; set; }

        public long FB_adset_id { get; set; }

        public string FB_adset_name { get; set; }

        public long FB_ad_id { get; set; }

        public string FB_ad_name { get; set; }

        public string EventJson { get; set; }

        public DateTime EventTimestampUtc { get; set; }

        public string UnityUserID { get; set; }

        public string EventName { get; set; }

        /// <summary>
        /// Stored exactly as given; nothing here computes the hash.
        /// </summary>
        public long EventHashCode { get; set; }

        public string Platform { get; set; }

        public string EventUUID { get; set; }
    }
}
