/*
 * Per-account, per-event count of wins toward a borrow unlock, with a flag that is set once it is
 * completed.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class BorrowUnlockEvent
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount Account { get; set; }

        public string EventId { get; set; }

        public int WinCount { get; set; }

        public bool IsCompleted { get; set; }
    }
}
