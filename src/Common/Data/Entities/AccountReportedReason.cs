/*
 * Lookup row for report reasons; NameId holds each reason's identifier text.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities;

public class AccountReportedReason
{
    [Key]
    public int Id { get; set; }

    public string NameId { get; set; }
}
