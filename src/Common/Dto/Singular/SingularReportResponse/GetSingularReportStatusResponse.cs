using Newtonsoft.Json;

namespace Common.Dto.Singular.SingularReportResponse;

public class GetSingularReportStatusResponse : SingularReportResponseBase
{
    public Value? value { get; set; }

    /// <summary>
    /// download_url can be used only when status is Ready.
    /// </summary>
    public class Value
    {
        /// <summary>
        /// Report execution status. Possible values - NEW - folder created for the report on our end. <br/>
        /// In_Process - report acquisition from your account in progress. <br/>
        /// Ready - Report available for download. <br/>
        /// Failed - report failed due to bad parameters or due to other generic failures, contact Singular support (integration@singular.net)
        /// </summary>
        public SingularReportStatusEnum status { get; set; }

        /// <summary>
        /// By default, 3600 = 1 hr, and is always within a minute or two. <br/>
        /// When & how long a report is available for download through the URL?
        /// </summary>
        public int url_expires_in { get; set; }
        /// <summary>
        /// The URL generation time. date & time
        /// </summary>
        public string generated_url_time_in_utc { get; set; }
        /// <summary>
        /// This URL is available for download until this date & time.
        /// </summary>
        public string url_expired_time_in_utc { get; set; }
        /// <summary>
        /// Download URL to get the Report data
        /// </summary>
        public string download_url { get; set; }
    
        /// <summary>
        /// Matches the id returned when the report was created.
        /// </summary>
        public string report_id { get; set; }
    }
}
