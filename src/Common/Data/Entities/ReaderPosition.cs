/*
 * Stores a reader id with a long position and a date. Id is a database-generated identity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities;

public class ReaderPosition
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }
    public DateTime Date { get; set; }
    public string ReaderId { get; set; }
    public long Position { get; set; }
}
