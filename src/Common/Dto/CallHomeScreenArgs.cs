/*
 * Client details sent with a home-screen call and embedded in InitGameDatasReq. Its numeric fields
 * are nullable, so a missing value is distinct from zero.
 */
namespace Common.Dto
{
    public class CallHomeScreenArgs
    {
        public long? Bs { get; set; }
        public long? CheatFlags { get; set; }
        public string Fingerprint { get; set; }
        public string Platform { get; set; }
        public string Version { get; set; }
        public string UnityUserID { get; set; }
        public string LanguageID { get; set; }
    }
}
