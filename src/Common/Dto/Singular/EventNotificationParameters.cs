
namespace Common.Dto.Singular;

/*
 * Unity에서 싱글라에 이벤트를 보낼때 사용하는 파라미터
 */
public class EventNotificationParameters
{
    /// <summary>
    /// 이벤트의 이름(식별자)
    /// 이름을 혼합하여 사용하지 마세요. ex) pvp_eliminate_transcendence
    /// </summary>
    public string n { get; set; }

    /// <summary>
    /// 이벤트 값 혹은 플레이어의 행동. ["valor", "click_donate"]
    /// </summary>
    public string? a { get; set; }

    /// <summary>
    /// "양의 정수"로 표현된 이벤트 값 보유. 캐릭터의 레벨 혹은 캐릭터의 수. [10, 5230]
    /// </summary>
    public string? p { get; set; }

    /// <summary>
    /// 이벤트와 연관된 고유 식별자. ["game_1", "player_23"]
    /// </summary>
    public string? i { get; set; }

    /// <summary>
    /// IPV4 주소
    /// </summary>
    public string? ip { get; set; }

    /// <summary>
    /// iOS 기기의 Advertising Identifier. 
    /// 따옴표(`"’), 대시(`-’)와 같은 특수문자가 제외된 string 값
    /// </summary>
    public string? idfa { get; set; }

    /// <summary>
    /// iOS 기기의 identifier, iOS 기기가 같은 디벨로퍼의 다른 앱에 대해 disambiguate하게 함. 
    /// 따옴표(`"’), 대시(`-’)와 같은 특수문자가 제외된 string 값
    /// </summary>
    public string? idfv { get; set; }

    /// <summary>
    /// Android의 Google Advertising Identifier 
    /// 따옴표(`"’), 대시(`-’)와 같은 특수문자가 제외된 string 값
    /// </summary>
    public string? aifa { get; set; }

    /// <summary>
    /// Amazon advertising identifier
    /// 따옴표(`"’), 대시(`-’)와 같은 특수문자가 제외된 string 값
    /// </summary>
    public string? asid { get; set; }

    /// <summary>
    /// 해시처리되지 않은 Android ID
    /// </summary>
    public string? andi { get; set; }

    /// <summary>
    /// Amazon ad tracking limited
    /// </summary>
    public string? sdid { get; set; }

    /// <summary>
    /// 앱의 버전 // - 2중 하이픈 X // 예시) 1.10.1
    /// </summary>
    public string? ve { get; set; }

    /// <summary>
    /// 팝업 창에 기입된 정보. restricted, denied, authorized, else
    /// </summary>
    public AttAuthorizationStatusEnum att_authorization_status { get; set; }
}
