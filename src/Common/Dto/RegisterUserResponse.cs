/*
 * Registration response with no fields beyond the BaseResponse error data.
 */
namespace Common.Dto;

public class RegisterUserResponse : BaseResponse
{

}
