/*
 * Attribution record for an account, one row per marketing event, holding campaign, ad and source
 * fields plus a raw parameter blob.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities;

public class AccountMarketingEvent
{
    [Key]
    public int Id { get; set; }

    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }

    public string AccountId { get; set; }

    public EnumMarketingEventType Type { get; set; }

    public DateTime UtcCreated { get; set; }

    public string UtmCampaign { get; set; }
    public string CampaignId { get; set; }
    public string Channel { get; set; }
    public string Adset { get; set; }
    public string AdsetId { get; set; }
    public string AdId { get; set; }
    public string SiteId { get; set; }
    public string UtmSource { get; set; }
    public string UtmMedium { get; set; }
    public string ClickId { get; set; }
    public string Partner { get; set; }
    public string Device { get; set; }

    /// <summary>
    /// Stored as a PostgreSQL jsonb column, so the string must be valid JSON or the insert fails.
    /// The other fields are plain text.
    /// </summary>
    [Column(TypeName = "jsonb")]
    public string Params { get; set; }
}
