/*
 * Inbox payloads: claiming one message by id or all messages at once, and marking a message as
 * read. Both responses return the list of read message records, and the claim response adds
 * inventory changes.
 */
using System.Collections.Generic;

namespace Common.Dto;

public class ClaimInboxMessageRequest
{
    public int MessageId { get; set; }
}

public class ClaimAllInboxMessageRequest
{
}
public class ClaimInboxMessageResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
    public List<ReadInboxMessageCloudData> ReadMessages { get; set; }
}

public class ReadInboxMessageRequest
{
    public int MessageId { get; set; }
}

public class ReadInboxMessageResponse : BaseResponse
{
    public List<ReadInboxMessageCloudData> ReadMessages { get; set; }
}
