/*
 * Logs a network report job by Report_Id, with its status, the UTC start and end dates, its
 * creation time, a download URL, and a flag for whether it was downloaded.
 */
namespace Common.SingularContext
{
    using Common;
    using System;
    using System.ComponentModel.DataAnnotations;

    public class SingularNetworkReportLogs
    {
        [Key]
        public int Id { get; set; }
        public string Report_Id { get; set; }
        public SingularReportStatusEnum Status { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime StartDateUtc { get; set; }
        public DateTime EndDateUtc { get; set; }
        public string DownloadUrl { get; set; }
        public bool IsDownloaded { get; set; }
    }
}
