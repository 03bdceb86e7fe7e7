/*
 * Holds a raw signing key along with the Amz algorithm, credential, date, expiry and
 * signed-headers strings, plus a string to sign kept without its canonical part.
 */
namespace Common.Dto.ControPanel.Reports
{
    public class AmzCredentials
    {
        public byte[] SigningKey { get; set; }
        public string StringToSignWithoutCanonical { get; set; }
        public string AmzAlgorithm { get; set; }
        public string AmzCredential { get; set; }
        public string AmzDate { get; set; }
        public string AmzExpires { get; set; }
        public string AmzSignedHeaders { get; set; }
    }
}
