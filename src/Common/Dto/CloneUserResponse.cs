/*
 * Clone response that returns the account id of the created account.
 */
namespace Common.Dto;

public class CloneUserResponse : BaseResponse
{
    public string AccountId { get; set; }
}
