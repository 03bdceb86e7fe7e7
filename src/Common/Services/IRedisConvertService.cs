/*
 * Declares a service interface with no members, so implementing it requires nothing.
 */
namespace Common.Services;

public interface IRedisConvertService
{
}
