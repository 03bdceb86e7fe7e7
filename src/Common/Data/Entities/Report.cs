using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities;

/// <summary>
/// A generated report; Nickname, ReportLink, Signature and AmzDate are not stored and are filled
/// per request.
/// </summary>
public class Report
{
    public int Id {get;set;}
    public Guid Guid {get;set;}
    public DateTime UtcDateCreated { get; set; }
    public DateTime UtcDateLastUpdated {get;set;}
    public EnumReportStatus Status {get;set;}
    public EnumReportType Type {get;set;}
    public string AccountRequestedBy {get;set;} //Player account that requested the report //May expaned it to an Admin user or task sheduler that can do this automatically on the backend side for some teams.
    /// <summary>
    /// Defaults cover all time up to creation when no range is given.
    /// </summary>
    public DateTime UtcReportStartDate {get;set;} = DateTime.MinValue;
    public DateTime UtcReportEndDate {get;set;} = DateTime.UtcNow;
    public string Message {get;set;} //Can be status message error message or any message that is generated for the user to indicate issues or phase of the report

    [NotMapped]
    public string Nickname { get; set; }

    /// <summary>
    /// Url that can be download
    /// </summary>
    [NotMapped]
    public string ReportLink { get; set; }

    public string GetFileName()
    {
        // "hh" is a 12-hour clock with no AM/PM, so 01:00 and 13:00 give the same file name part.
        return $"{Type}_{UtcReportStartDate:dd-MM-yyyy_hh-mm-ss}_to_{UtcReportEndDate:dd-MM-yyyy_hh-mm-ss}.csv";
    }

    [NotMapped]
    public string Signature { get; set; }
    [NotMapped]
    public string AmzDate { get; set; }
    
    public decimal ReportProgress { get; set; }
}
