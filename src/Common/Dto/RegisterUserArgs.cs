/*
 * Registration request that carries a single token string.
 */
namespace Common.Dto;

public class RegisterUserArgs
{
    public string Token { get; set; }
}
