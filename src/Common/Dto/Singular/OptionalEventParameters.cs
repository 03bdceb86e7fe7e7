
namespace Common.Dto.Singular;

public class OptionalEventParameters
{
    /// <summary>
    /// game user_id
    /// </summary>
    public string? custom_user_id { get; set; }

    /// <summary>
    /// ex) 1635755165
    /// </summary>
    public long utime { get; set; }

    /// <summary>
    /// 밀리초를 사용 
    /// ex) 1635755165689
    /// </summary>
    public long umilisec { get; set; }

    /// <summary>
    /// 유저의 IP 이미 생성된 유저를 대상으로는 동작하지 않음
    /// </summary>
    public bool use_ip { get; set; }

    /// <summary>
    /// 리엔게이지먼트 캠페인 구분
    /// </summary>
    public string? e { get; set; }

    /// <summary>
    /// 멀티 이벤트 세팅
    /// </summary>
    public string? global_properties { get; set; }

    /// <summary>
    /// SKAN Conversion Value
    /// </summary>
    public int skan_conversion_value { get; set; } = 0;

    /// <summary>
    /// 최초 SKAN 커넥터 호출
    /// 밀리초에서 자리수 하나 깎아서 보내기
    /// </summary>
    public long skan_first_call_timestamp { get; set; }  

    /// <summary>
    /// 마지막 SKAN 커넥터 호출
    /// 밀리초에서 자리수 하나 깎아서 보내기
    /// </summary>
    public long skan_last_call_timestamp { get; set; }  
    
}
