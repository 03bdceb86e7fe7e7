namespace Common.Dto.Singular;

/// <summary>
/// Query for a report request. Leaving a nullable field null leaves that option unset.
/// </summary>
public class ReportQueryParams
{
    public List<string>? dimensions { get; set; }
    
    public List<string>? metrics { get; set; }
    
    /// <summary>
    /// 리포트 데이터의 시작 일자, 포맷은 yyyy-mm-dd
    /// </summary>
    public DateTime start_date { get; set; }
    
    /// <summary>
    /// 리포트 데이터의 종료 일자, 기본: yesterday
    /// </summary>
    public DateTime end_date { get; set; }

    /// <summary>
    /// csv
    /// </summary>
    public string? format { get; set; }

    /// <summary>
    /// 다운로드되는 리포트의 국가코드 포맷, 
    /// long, 국가 이름의 full length로 표기 
    /// short, 2자리 국가 코드를 표기
    /// </summary>
    public string? country_code_format { get; set; }

    /// <summary>
    /// 다운로드되는 리포트의 데이터를 시간별로 분류 "date","date_hour"
    /// </summary>
    public string? time_breakdown { get; set; }

}
