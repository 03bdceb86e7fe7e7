/*
 * Records one session by VerkoSid for an account: UA, IP, country, region, platform, browser and
 * Deevice fields, with a start time and an optional end time.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities;

public class VerkoSession
{
    [Key]
    public long Id { get; set; }
    public string? VerkoSid { get; set; }
    public string? AccountId { get; set; }
    public string? UA { get; set; }
    public string? IP { get; set; }
    public DateTime UtcStart { get; set; }
    public DateTime? UtcEnd { get; set; }
    public string? Country { get; set; }
    public string? CountryName { get; set; }
    public string? Region { get; set; }
    public string? Platform { get; set; }
    public string? Browser { get; set; }
    public string? Deevice { get; set; }
}
