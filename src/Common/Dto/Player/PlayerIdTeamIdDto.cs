/*
 * Pairs an account id with the number of its team.
 */
namespace Common.Dto.Player;

public class PlayerIdTeamIdDto
{
    public string AccountId { get; set; }
    public int TeamId { get; set; }
}
