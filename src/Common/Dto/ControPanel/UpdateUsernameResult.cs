/*
 * Outcome of a username update: a success flag and an error message.
 */
namespace Common.Dto.ControPanel
{
    public class UpdateUsernameResult
    {
        public bool success { get; set; }
        public string error { get; set; }
    }
}
