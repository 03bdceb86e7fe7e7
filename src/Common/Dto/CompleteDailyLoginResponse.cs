/*
 * Response to completing a daily login, returning only the updated daily login record.
 */
namespace Common.Dto;

public class CompleteDailyLoginResponse : BaseResponse
{
    public DailyLoginCloudData DailyLoginCloudData { get; set; }
}
