/*
 * Stores a raw event as a JsonDocument keyed by Id. Dispose releases the document's pooled memory
 * and skips a null RawEvent.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Common.Data.Entities.SingularContext;

public class GameEvent : IDisposable
{
    [Key]
    public int Id { get; set; }

    public JsonDocument? RawEvent { get; set; }

    public void Dispose()
    {
        RawEvent?.Dispose();
    }
}
