/*
 * Per-account, per-event borrowing counter with an event index, convertible to cloud data.
 */
using WelsaLor.Data.Entities;
using Common.Dto;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class BorrowingEvent
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount Account { get; set; }

        public string EventId { get; set; }

        public int EventIndex { get; set; }

        public int BorrowCount { get; set; }

        /// <summary>
        /// Copies only the event fields and the count. AccountId is not included, so the receiver
        /// must already know the owner.
        /// </summary>
        public BorrowingEventCloudData CreateCloudData()
        {
            return new BorrowingEventCloudData()
            {
                EventId = EventId,
                EventIndex = EventIndex,
                BorrowCount = BorrowCount
            };
        }
    }
}
