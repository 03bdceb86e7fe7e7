/*
 * Response with no fields of its own beyond what it inherits from BaseResponse.
 */
namespace Common.Dto;

public class SelectCharacterResponse : BaseResponse
{

}
