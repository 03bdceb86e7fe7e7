/*
 * Carries one player's end-of-session record: session, account and ultimate ids, end reason, bot
 * flag, in-game and team info, and three ping figures. SetPlayerTeam copies TeamInfo into
 * GameInfo, so call it after TeamInfo is filled.
 */
namespace Common.Dto.SessionInfo;

public class EndForPlayerSessionInfo
{
    public string SessionId { get; set; }
    public string Reason { get; set; }
    public string UltimateID { get; set; }
    public string AccountID { get; set; }
    public GameSessionInfoDto.PlayerIngameInfo GameInfo { get; set; } = new();
    public GameSessionInfoDto.PlayerTeamInfo TeamInfo { get; set; } = new();
    public bool IsBot { get; set; }
    public void SetPlayerTeam()
    {
        GameInfo.PlayerTeam = TeamInfo;
    }
    public int Ping50 { get; set; }
    public int Ping90 { get; set; }
    public int Ping95 { get; set; }
}
