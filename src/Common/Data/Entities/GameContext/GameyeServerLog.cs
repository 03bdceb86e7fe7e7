/*
 * Logs a server by ServerId, build, region and project version at DateCreated. IsCheckedByWorker
 * and CheckedWorkerTime let a worker mark the row.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext
{
    /// <summary>
    /// This composite index is ordered DateCreated, BuildId, Region, so it serves queries that
    /// filter by time first and then by build and region.
    /// </summary>
    [Index(nameof(DateCreated), nameof(BuildId), nameof(Region), Name = "IX_GameyeServerLog_DateCreated_BuildId_Region")]
    public class GameyeServerLog
    {
        [Key]
        public int Id { get; set; }

        public string ServerId { get; set; }
        public string BuildId { get; set; }
        public string Region { get; set; }
        public string ProjectVersion { get; set; }
        public DateTime DateCreated { get; set; }

        public bool IsCheckedByWorker { get; set; }
        public DateTime? CheckedWorkerTime { get; set; }
    }
}
