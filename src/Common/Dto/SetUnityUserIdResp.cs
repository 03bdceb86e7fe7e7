/*
 * Response to setting the Unity user id; it carries only error data.
 */
namespace Common.Dto;

public class SetUnityUserIdResp : BaseResponse
{

}
