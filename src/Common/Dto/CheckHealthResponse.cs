/*
 * Empty health-check body; unlike most responses here, it does not extend BaseResponse.
 */
namespace Common.Dto;

public class CheckHealthResponse
{

}
