/*
 * Player report that links the reported account, the reporting account, the session and a reason
 * row, each by a foreign key.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities;

public class AccountReported
{
    [Key]
    public int Id { get; set; }

    public string AccountId { get; set; }

    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }

    public string ReporterAccountId { get; set; }

    [ForeignKey("ReporterAccountId")]
    public PlayerAccount ReporterAccount { get; set; }

    public DateTime ReportTime { get; set; }

    public string SessionId { get; set; }

    /// <summary>
    /// The property is named Reason but maps to the AccountReportedReason column, and it serves as
    /// the key of the reason navigation below.
    /// </summary>
    [Column("AccountReportedReason")]
    public int Reason { get; set; }

    [ForeignKey("Reason")]
    public AccountReportedReason AccountReportedReason { get; set; }
}
