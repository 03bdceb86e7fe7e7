/*
 * Inbox message entity sent either to all users or to the listed account ids. It holds title and
 * content with localization ids, a UTC display window, reward rows and audit fields.
 * CreateCloudData copies only the display fields into the client DTO and leaves out targeting, the
 * enabled flag, rewards and audit data.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Common.Dto;

namespace Common.Data.Entities;

public class InboxMessage
{
    [Key]
    public int Id { get; set; }
    public bool ForAllUsers { get; set; }
    public string[] AccountIds { get; set; }
    /// <summary>
    /// Sender and Type are written by System.Text.Json as enum member names rather than integers.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public InboxMessageSenderType Sender { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public InboxMessageType Type { get; set; } 
    public string Title { get; set; }
    public string TitleLocId { get; set; }
    public string Content { get; set; }
    public string ContentLocId { get; set; }
    public string Hyperlink { get; set; }
    public DateTime FromDateUTC { get; set; }
    public DateTime EndDateUTC { get; set; }
    public bool IsEnabled { get; set; }
    public List<InboxMessageReward> InboxMessageRewards { get; set; }
    public string CreatedBy { get; set; }
    public string LastModifiedBy { get; set; }
    public DateTime LastModifiedUTC { get; set; }
    public string[] Params { get; set; }
    public string Param1 { get; set; }
    public string Param2 { get; set; }
    public string Param3 { get; set; }

    /// <summary>
    /// Arrays such as Params are assigned by reference, so the DTO and the entity share them.
    /// </summary>
    public InboxMessageCloudData CreateCloudData()
    {
        return new InboxMessageCloudData()
        {
            Id = Id,
            Sender = Sender,
            Type = Type,
            Title = Title,
            TitleLocId = TitleLocId,
            Content = Content,
            ContentLocId = ContentLocId,
            Hyperlink = Hyperlink,
            FromDateUTC = FromDateUTC,
            EndDateUTC = EndDateUTC,
            Params = Params,
            Param1 = Param1,
            Param2 = Param2,
            Param3 = Param3
        };
    }
}
