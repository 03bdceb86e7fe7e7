/*
 * Count stored per UTC date, with the DateTime itself as primary key.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities
{
    public class SessionStat
    {
        [Key]
        public DateTime UtcDate {  get; set; }
        public int Count { get; set; }
    }
}
