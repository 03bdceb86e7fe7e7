/*
 * String constants for Singular event field names: the device ad ids, site, network, campaign,
 * platform, event name and hash code, two timestamps, tracker campaign name, user id, amount and
 * currency. The keys mix snake_case and camelCase, so each must match its source spelling exactly.
 */
using CsvHelper.Configuration.Attributes;

namespace Common.Dto.Singular;

public class SingularEventProperties
{
    public const string Aifa = "aifa";
    public const string Idfa = "idfa";
    public const string Idfv = "idfv";
    public const string Site = "site";
    public const string Network = "network";
    public const string Campaign = "campaign";
    public const string Platform = "platform";
    public const string EventName = "event_name";
    public const string EventHashCode = "eventHashCode";
    public const string EventUtcTimestamp = "event_utc_timestamp";
    public const string EventCreationTimeUtc = "eventCreationTimeUtc";
    public const string TrackerCampaignName = "tracker_campaign_name";
    public const string UserId = "user_id";
    public const string Amount = "amount";
    public const string Currency = "currency";
}
