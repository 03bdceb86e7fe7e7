/*
 * Holds a background worker's state row: name, severity, last update time, sleep and max process
 * times in seconds, version strings and optional config JSON. The constructor sets seven required
 * values. Disabled reports whether Severity is Disabled, and Clone returns a copy.
 */
using System.ComponentModel.DataAnnotations;
using Common;

namespace Common.Data.Entities;

public class WorkerState
{
    public const int BASE_WORKER_WAIT_TIME = 300;

    /// <summary>
    /// Parameter names match property names, which lets EF Core bind this constructor when it
    /// materializes rows. Id, Status, ApiVersion and ConfigJson are filled by their setters.
    /// </summary>
    public WorkerState(string WorkerName, EnumWorkerSeverity Severity, DateTime LastTimeUpdated, int ServiceSleepTimeSecs, int ServiceMaxProcessTimeSecs, string GameDataVersion, string LocalizationVersion)
    {
        this.Severity = Severity;
        this.WorkerName = WorkerName;
        this.LastTimeUpdated = LastTimeUpdated;
        this.ServiceSleepTimeSecs = ServiceSleepTimeSecs;
        this.ServiceMaxProcessTimeSecs = ServiceMaxProcessTimeSecs;
        this.GameDataVersion = GameDataVersion;
        this.LocalizationVersion = LocalizationVersion;
    }
    public int Id { get; set; }
    
    public int Status { get; set; }

    public EnumWorkerSeverity Severity { get; set; }

    public string WorkerName { get; set; }
    
    public DateTime LastTimeUpdated { get; set; }
    
    public int ServiceSleepTimeSecs { get; set; }
    
    public int ServiceMaxProcessTimeSecs { get; set; }
    
    public string? ApiVersion { get; set; }
    
    public string GameDataVersion { get; set; }
    
    public string LocalizationVersion { get; set; }
    
    public string? ConfigJson { get; set; }

    /// <summary>
    /// MemberwiseClone is shallow, but every field is a value type, an enum or a string, so the
    /// copy shares no mutable state.
    /// </summary>
    public WorkerState? Clone()
    {
        return this.MemberwiseClone() as WorkerState;
    }

    public bool Disabled()
    {
        return Severity == EnumWorkerSeverity.Disabled;
    }

}
