/*
 * Report request: the reported account, an integer reason and a session id.
 */
namespace Common.Dto;

public class ReportAccountArgs
{
    public string AccountId { get; set; }
    public int Reason { get; set; }
    public string SessionId { get; set; }
}
