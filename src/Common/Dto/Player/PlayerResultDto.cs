/*
 * Player result: error, token and the player's info.
 */
namespace Common.Dto.Player;

public class PlayerResultDto
{
    public string error { get; set; }
    public string token { get; set; }
    public PlayerInfoDto userInfo { get; set; }
}
