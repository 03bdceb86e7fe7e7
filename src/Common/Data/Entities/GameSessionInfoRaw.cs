/*
 * Keyed entity storing a session's data as a raw string, with its session id and creation time.
 */
using System.ComponentModel.DataAnnotations;
using Common.Dto;

namespace Common.Data.Entities
{
    public class GameSessionInfoRaw
    {
        [Key]
        public int Id { get; set; }
        public DateTime DateCreated { get; set; }
        public string SessionId { get; set; }
        public string RawData { get; set; }
    }
}
