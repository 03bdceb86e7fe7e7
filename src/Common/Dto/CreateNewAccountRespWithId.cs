/*
 * New-account response extended with the id of the created account.
 */
namespace Common.Dto
{
    public class CreateNewAccountRespWithId : CreateNewAccountResponse
    {
        public string AccountId { get; set; }
    }
}
