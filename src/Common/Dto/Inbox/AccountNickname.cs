/*
 * Value-type pair of an account ID and its nickname. Assigning it copies both fields.
 */
namespace Common.Dto.Inbox;

public struct AccountNickname
{
    public AccountNickname(string AccountId, string Nickname)
    {
        this.AccountId = AccountId;
        this.Nickname = Nickname;
    }

    public string AccountId { get; set; }
    public string Nickname { get; set; }
}
