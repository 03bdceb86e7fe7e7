/*
 * Play validation response with no fields beyond the error data.
 */
namespace Common.Dto;

public class ValidateAccountCanPlayResponse : BaseResponse
{
}
