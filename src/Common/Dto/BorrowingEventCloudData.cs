/*
 * Borrow count for one event, identified by its id and index.
 */
namespace Common.Dto {
    public class BorrowingEventCloudData {
        public string EventId { get; set; }
        public int EventIndex { get; set; }
        public int BorrowCount { get; set; }
    }
}
