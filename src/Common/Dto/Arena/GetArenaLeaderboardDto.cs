/*
 * Leaderboard row that pairs an arena entry with the player's nickname, last premium pass id and
 * VIP flag.
 */
using Common.Data.Entities;

namespace Common.Dto.Arena;

public class GetArenaLeaderboardDto
{
    public AccountArena Arena { get; set; }
    
    public string Nickname { get; set; }

    public string LastPremiumBattlePassId { get; set; }

    public bool HasVIPSubscription { get; set; }
}
