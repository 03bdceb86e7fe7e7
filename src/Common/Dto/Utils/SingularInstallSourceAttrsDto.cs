/*
 * Install attribution record covering app and device ids, event, click and install timestamps,
 * network, campaign and tracker details, device and location, an amount with its currency, and
 * Facebook, Twitter, fraud and receipt-validation fields. The property names are in snake_case.
 * Default serializer settings bind keys by property name, so renaming a property changes which key
 * it reads.
 */
namespace Common.Dto.Utils {
    public class SingularInstallSourceAttrsDto {
        public string app_name { get; set; }
        public string longname { get; set; }
        public string platform { get; set; }
        public string event_name { get; set; }
        public string idfa { get; set; }
        public string idfv { get; set; }
        public string aifa { get; set; }
        public string android_id { get; set; }
        /// <summary>
        /// The timestamps are longs, so values wider than 32 bits still fit.
        /// </summary>
        public long event_utc_timestamp { get; set; }
        public long click_utc_timestamp { get; set; }
        public long install_utc_timestamp { get; set; }
        /// <summary>
        /// Flags such as is_organic, is_viewthrough, is_reengagement, limit_ad_tracking,
        /// is_first_event and purchase_receipt_valid are ints rather than bools, so code reading
        /// them compares numbers, not true and false.
        /// </summary>
        public int is_organic { get; set; }
        public int is_viewthrough { get; set; }
        public string network { get; set; }
        public string network_tiktok_restricted { get; set; }
        public string campaign { get; set; }
        public string campaign_group { get; set; }
        public string campaign_tiktok_restricted { get; set; }
        public string tracker_campaign_name { get; set; }
        /// <summary>
        /// The tracker ids are longs, but tracker_publisher_id is a string, so a non-numeric
        /// publisher id still binds.
        /// </summary>
        public long tracker_campaign_id { get; set; }
        public string tracker_sub_campaign_name { get; set; }
        public long tracker_sub_campaign_id { get; set; }
        public string tracker_creative_name { get; set; }
        public long tracker_creative_id { get; set; }
        public string tracker_publisher_id { get; set; }
        public long tracker_publisher_sub_id { get; set; }
        public string tracker_publisher_site_name { get; set; }
        public long tracker_publisher_site_id { get; set; }
        public string tracker_publisher_sub_site_name { get; set; }
        public long tracker_publisher_sub_site_id { get; set; }
        public string tracker_name { get; set; }
        public string creative { get; set; }
        public string site { get; set; }
        public string user_id { get; set; }
        public string singular_click_id { get; set; }
        public int is_reengagement { get; set; }
        public string click_ip { get; set; }
        public string os_version { get; set; }
        public string app_version { get; set; }
        public string country { get; set; }
        public string city { get; set; }
        public int limit_ad_tracking { get; set; }
        public string device_model { get; set; }
        public string device_brand { get; set; }
        public string match_type { get; set; }
        /// <summary>
        /// The amount is a decimal, so it keeps exact decimal digits.
        /// </summary>
        public decimal amount { get; set; }
        public string currency { get; set; }
        public int is_first_event { get; set; }
        // Facebook Ads Campaign Attribution
        public long fb_campaign_id { get; set; }
        /// <summary>
        /// The Facebook ids are longs, whereas the Twitter ids below are strings.
        /// </summary>
        public string fb_campaign_name { get; set; }
        public long fb_adset_id { get; set; }
        public string fb_adset_name { get; set; }
        public long fb_ad_id { get; set; }
        public string fb_ad_name { get; set; }
        // Twitter Ads Campaign Attribution
        public string twitter_campaign_name { get; set; }
        public string twitter_campaign_id { get; set; }
        public string twitter_line_id { get; set; }
        // Fraud Metadata
        public string fraud_status { get; set; }
        /// <summary>
        /// The fraud fields are free-form strings.
        /// </summary>
        public string fraud_reason { get; set; }
        // IAP Validation
        public int purchase_receipt_valid { get; set; }
    }
}
