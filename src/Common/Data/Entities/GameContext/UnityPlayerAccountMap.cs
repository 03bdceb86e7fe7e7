/*
 * Maps a Unity user ID to an account ID, one row per pairing with its UTC creation time; nothing
 * here enforces uniqueness.
 */
namespace Common.Data.Entities.GameContext
{
    using System.ComponentModel.DataAnnotations;

    public class UnityPlayerAccountMap
    {
        [Key]
        public int Id { get; set; }

        public string UnityUserID { get; set; }

        public string AccountId { get; set; }

        public DateTime DateCreatedUtc { get; set; }
    }
}
