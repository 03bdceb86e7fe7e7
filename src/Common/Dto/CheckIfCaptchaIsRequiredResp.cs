/*
 * Response holding a single flag that says whether a captcha is required.
 */
namespace Common.Dto;

public class CheckIfCaptchaIsRequiredResp : BaseResponse
{
    public bool IsCaptchaRequired { get; set; }
}
