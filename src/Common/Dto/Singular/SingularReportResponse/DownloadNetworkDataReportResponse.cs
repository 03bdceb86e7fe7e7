/*
 * Downloaded network data report, holding a row count and a results list that may be null.
 */
using Newtonsoft.Json;

namespace Common.Dto.Singular.SingularReportResponse;

public class DownloadNetworkDataReportResponse
{
    public int num_of_rows { get; set; }
    
    public List<NetworkDataReportDto>? results { get; set; }
}
