/*
 * Per-account read and claim state for one inbox message, joined to InboxMessage by MessageId and
 * to the account by AccountId. A null date means the message is not yet read or claimed.
 * CreateCloudData passes both dates through unchanged.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;
using Common.Dto;

namespace Common.Data.Entities;

public class ReadInboxMessage
{
    public int MessageId { get; set; }
    [ForeignKey("MessageId")]
    public InboxMessage InboxMessage { get; set; }
    public string AccountId { get; set; }
    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }
    public DateTime? ClaimDate { get; set; }
    public DateTime? ReadDate { get; set; }

    public ReadInboxMessageCloudData CreateCloudData()
    {
        return new ReadInboxMessageCloudData()
        {
            MessageId = MessageId,
            ClaimDate = ClaimDate,
            ReadDate = ReadDate
        };
    }
}
