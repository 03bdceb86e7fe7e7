/*
 * Combined response carrying captcha state, new-account details, game data and the full
 * home-screen data.
 */
using Common.Dto.GameData;

namespace Common.Dto;

public class InitGameDatasResp : BaseResponse
{
    public bool IsCaptchaEnabled { get; set; }
    public CreateNewAccountRespWithId CreateNewAccountInfo { get; set; }
    public GameDatasResponse GameDatasInfo { get; set; }
    public GetUserAllDataResponse HomeScreenInfo { get; set; }
}
