/*
 * Reply to a report creation request, carrying the new report id inside value.
 */
namespace Common.Dto.Singular.SingularReportResponse;

public class CreateSingularReportResponse:SingularReportResponseBase
{
    public Value value { get; set; }

    public class Value
    {
        public string report_id { get; set; }
    }

}
