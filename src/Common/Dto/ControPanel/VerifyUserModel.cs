/*
 * Account id, nickname, verified flag and NFT count for one user.
 */
namespace Common.Dto.ControPanel
{
    public class VerifyUserModel
    {
        public string AccountId { get; set; }
        public string Nickname { get; set; }
        public bool IsVerified { get; set; }
        public int NftsNumber { get; set; }
    }
}
