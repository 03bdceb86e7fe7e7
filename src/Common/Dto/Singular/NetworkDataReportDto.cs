/*
 * One row of ad network data in a Singular report download, with snake_case names that match the
 * response fields. Every member is nullable, so a missing field stays null rather than reading as
 * zero.
 */
using Newtonsoft.Json;

namespace Common.Dto.Singular;

public class NetworkDataReportDto
{
    public string? app { get; set; }
    public string? source { get; set; }
    public string? adn_campaign_id { get; set; }
    public string? adn_campaign_name { get; set; }
    public string? data_connector_timestamp_utc { get; set; }
    public string? platform { get; set; }
    public string? adn_sub_campaign_id { get; set; }
    public string? adn_sub_campaign_name { get; set; }
    /// <summary>
    /// Cost, impressions, clicks and installs are all nullable decimals. The dates and timestamp
    /// stay as unparsed strings.
    /// </summary>
    public decimal? adn_cost { get; set; }
    public decimal? adn_original_cost { get; set; }
    
    public decimal? adn_impressions { get; set; }
    
    public decimal? adn_clicks { get; set; }

    public decimal? adn_installs { get; set; }
    public string? end_date { get; set; }
    public string? start_date { get; set; }

}
