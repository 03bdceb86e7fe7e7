/*
 * Holds, per date, the new Web3 and Web2_5 account counts and integer retention values at D1, D3,
 * D7 and D30 for each group; RetentionReport stores its retention fields as decimals instead.
 */
namespace Common.Dto.ReportWorkers;

public class Web3RetentionReportServiceDto
{
    public DateOnly Date { get; set; }
    public int NewWeb3Accs { get; set; }
    public int NewWeb2_5Accs { get; set; }
    public int Web3RetentionD1 { get; set; }
    public int Web3RetentionD3 { get; set; }
    public int Web3RetentionD7 { get; set; }
    public int Web3RetentionD30 { get; set; }
    public int Web2_5RetentionD1 { get; set; }
    public int Web2_5RetentionD3 { get; set; }
    public int Web2_5RetentionD7 { get; set; }
    public int Web2_5RetentionD30 { get; set; }
}
