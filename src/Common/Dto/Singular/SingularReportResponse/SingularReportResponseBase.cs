namespace Common.Dto.Singular.SingularReportResponse;

/// <summary>
/// Shared status codes for report responses. The codes listed on substatus are set there and not on
/// status.
/// </summary>
public class SingularReportResponseBase
{
    /// <summary>
    /// 400, 403, 304, 200은 여기에 세팅이 안됨
    /// </summary>
    public int status { get; set; }
    /// <summary>
    /// 400, 403, 304, 200에는 세팅됨
    /// </summary>
    public int substatus { get; set; }
}
