/*
 * Token check response that adds a flag marking a new user.
 */
namespace Common.Dto;

public class CheckTokenResponse : BaseResponse
{
    public bool IsNewUser { get; set; }
}
