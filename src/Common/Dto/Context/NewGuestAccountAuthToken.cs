/*
 * Guest account token pair made of a guid string and a hash string.
 */
namespace Common.Dto.Context
{
    public class NewGuestAccountAuthToken
    {
        public string guid { get; set; }

        public string hash { get; set; }
    }
}
