/*
 * One history entry: user id and name at a UTC modification time, and whether the change was
 * forced.
 */
using System;

namespace Common.Dto.ControPanel
{
    public class UserProfileHistory
    {
        public int Id { get; set; }
        public DateTime UtcModified { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public bool IsForceChange { get; set; }
    }
}
