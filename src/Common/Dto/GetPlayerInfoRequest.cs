/*
 * Request naming the account whose player info is wanted.
 */
namespace Common.Dto
{
    public class GetPlayerInfoRequest
    {
        public string AccountId { get; set; }
    }
}
