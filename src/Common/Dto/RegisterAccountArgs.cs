/*
 * Account registration input: nickname, email, captcha, timeout and queue flags, an optional
 * account to clone from, a captcha token, a Unity user id and attribution key-value pairs.
 */
namespace Common.Dto
{
    public class RegisterAccountArgs
    {
        public string Nickname { get; set; }
        public string Email { get; set; }

        public bool CheckForCaptcha { get; set; }
        public bool IsTimeoutSensitive { get; set; }
        public bool OmitQueue { get; set; }
        public string CloneFromAccount { get; set; }

        public string CaptchaToken { get; set; }

        public string UnityUserID { get; set; }

        public System.Collections.Generic.Dictionary<string, string> AttributionParams { get; set; }
    }
}
