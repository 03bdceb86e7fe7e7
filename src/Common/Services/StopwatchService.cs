using System.Diagnostics;

namespace Common.Services;

/// <summary>
/// Measures intervals between successive checkpoints, not totals since start.
/// </summary>
public class StopwatchService : IDisposable
{
    Stopwatch stopwatch { get; set; }
    public TimeSpan elapsed { get; private set; }
    public Dictionary<string, TimeSpan> timesDic { get; private set; }

    public StopwatchService()
    {
        stopwatch = new Stopwatch();
        stopwatch.Start();
        elapsed = stopwatch.Elapsed;

        timesDic = new Dictionary<string, TimeSpan>();
    }

    /// <summary>
    ///  Add stopwatch time checkpoint
    /// </summary>
    /// <param name="checkpoint">Unique checkpoint name</param>
    /// <returns>true if checkpoint added: false if checkpoint exists with the same name</returns>
    public bool AddCheckpoint(string checkpoint)
    {
        if (timesDic.ContainsKey(checkpoint))
        {
            return false;
        }
        // Stores time since the previous checkpoint (or construction), e.g. checkpoints at 100 ms
        // and 250 ms record 100 and 150.
        timesDic[checkpoint] = stopwatch.Elapsed - elapsed;
        elapsed = stopwatch.Elapsed;
        return true;
    }
    
    public string GetStringTimes()
    {
        // Milliseconds are truncated to whole numbers.
        return string.Join(',', timesDic.Select(x => $"[{x.Key}] - {(int)x.Value.TotalMilliseconds}ms"));
    }
    
    /// <summary>
    /// Stops timing only; later checkpoints would record a frozen clock.
    /// </summary>
    public void Dispose()
    {
        stopwatch.Stop();
    }
}
