/*
 * Response combining new-account details with the full home-screen data.
 */
namespace Common.Dto;

public class CreateMegaNewAccountResp : BaseResponse
{
    public CreateNewAccountRespWithId CreateNewAccountInfo { get; set; }
    public GetUserAllDataResponse HomeScreenInfo { get; set; }
}
