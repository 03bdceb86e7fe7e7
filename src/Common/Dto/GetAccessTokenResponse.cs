/*
 * Response carrying a single string in Data alongside the error fields.
 */
namespace Common.Dto;

public class GetAccessTokenResponse : BaseResponse
{
    public string Data { get; set; }
}
