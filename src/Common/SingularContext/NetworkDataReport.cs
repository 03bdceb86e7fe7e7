/*
 * Stores one ad network report row, keyed by Id and tied to its report by Report_Id. It holds the
 * app, source and platform, campaign and sub-campaign identifiers and names, the connector
 * timestamp, and metrics for a single date.
 */
namespace Common.SingularContext
{
    using Common;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.ComponentModel.DataAnnotations;

    public class NetworkDataReport
    {
        [Key]
        public int Id { get; set; }
        public string Report_Id { get; set; }
        public string App { get; set; }
        public string Source { get; set; }
        public string Adn_campaign_id { get; set; }
        public string Adn_campaign_name { get; set; }
        public DateTime Data_connector_timestamp_utc { get; set; }
        public string Platform { get; set; }
        public string Adn_sub_campaign_id { get; set; }
        public string Adn_sub_campaign_name { get; set; }
        /// <summary>
        /// The cost and count metrics are nullable decimals, so a missing value stays distinct from
        /// zero.
        /// </summary>
        public decimal? Adn_cost { get; set; }
        public decimal? Adn_original_cost { get; set; }
        public decimal? Adn_impressions { get; set; }
        public decimal? Adn_clicks { get; set; }
        public decimal? Adn_installs { get; set; }
        public DateOnly Date { get; set; }
    }
}
