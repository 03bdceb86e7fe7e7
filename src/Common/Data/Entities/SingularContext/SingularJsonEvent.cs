/*
 * Holds a raw JsonDocument under an Id. Dispose returns the document's pooled buffers, so rows
 * should be disposed once done; a null RawEvent is skipped.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Common.Data.Entities.SingularContext;

public class SingularJsonEvent : IDisposable
{
    [Key]
    public int Id { get; set; }

    public JsonDocument? RawEvent { get; set; }

    public void Dispose()
    {
        RawEvent?.Dispose();
    }
}
