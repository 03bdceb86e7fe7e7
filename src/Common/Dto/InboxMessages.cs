/*
 * Inbox message data. Each message has a sender and a type, and its title and content can be given
 * as text or as localization ids. It also carries an optional link, a UTC display window,
 * parameters both as an array and as three single fields, attached rewards, and the account's read
 * state.
 */
using System;
using System.Collections.Generic;

namespace Common.Dto {
    public class InboxMessageCloudData {
        public int Id { get; set; }
        public InboxMessageSenderType Sender { get; set; }
        public InboxMessageType Type { get; set; }
        public string Title { get; set; }
        public string TitleLocId { get; set; }
        public string Content { get; set; }
        public string ContentLocId { get; set; }
        public string Hyperlink { get; set; }
        public DateTime FromDateUTC { get; set; }
        public DateTime EndDateUTC { get; set; }
        public string[] Params { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public List<InboxMessageRewardCloudData> Rewards { get; set; }
        /// <summary>
        /// The dates are nullable, so a read record can exist without a claim time or a read time.
        /// </summary>
        public ReadInboxMessageCloudData ReadMessage { get; set; }
        
    }

    public class InboxMessageRewardCloudData {
        public string ItemId { get; set; }
        public int Amount { get; set; }
        public string RewardPoolId { get; set; }
    }
    
    public class ReadInboxMessageCloudData {
        public int MessageId { get; set; }
        public System.DateTime? ClaimDate { get; set; }
        public System.DateTime? ReadDate { get; set; }
    }
}
