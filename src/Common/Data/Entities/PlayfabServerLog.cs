using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities;

/// <summary>
/// A game server log entry waiting to be handled by the log download worker.
/// </summary>
public class PlayfabServerLog
{
    /// <summary>
    /// Identity
    /// </summary>
    [Key]
    public int Id { get; set; }
    /// <summary>
    /// Pf server alias id
    /// </summary>
    public string AliasId { get; set; }
    /// <summary>
    /// Pf server alias name
    /// </summary>
    public string AliasName { get; set; }
    /// <summary>
    /// Current server it
    /// </summary>
    public string ServerId { get; set; }
    /// <summary>
    /// Game server build
    /// </summary>
    public string BuildId { get; set; }
    /// <summary>
    /// Server region
    /// </summary>
    public string Region { get; set; }
    /// <summary>
    /// Url to logs
    /// </summary>
    public string DownloadLogsUrl { get; set; }
    /// <summary>
    /// Creation date in UTC format
    /// </summary>
    public DateTime DateCreated { get; set; }
    /// <summary>
    /// True if this log has been checked by logs download function
    /// </summary>
    public bool IsCheckedByWorker { get; set; }
    /// <summary>
    /// Date time UTC when worker has checked this
    /// </summary>
    public DateTime? CheckedWorkerTime { get; set; }
}
