/*
 * Declares a service interface with no members, so implementing it requires nothing.
 */
namespace WelsaLor.Services;

public interface ICharacterService
{
}
