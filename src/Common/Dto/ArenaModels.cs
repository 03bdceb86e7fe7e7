/*
 * Arena records. These are a per-account, per-event arena entry with score and reward flags, and a
 * leaderboard row that adds rank, name and loadout. There is also a leaderboard page with its
 * member count, an event marker, and a single battle record with its outcome counters.
 */
using System;
using System.Collections.Generic;
using Common.Dto.Player;

namespace Common.Dto;

public class ArenaCloudData
{
    public int Id { get; set; }
    public string AccountId { get; set; }
    public string EventId { get; set; }
    public int LeaderboardScore { get; set; }
    public bool IsRewarded { get; set; }
    public bool IsPremium { get; set; }
    public bool IsRewardShowed { get; set; }
    public DateTime ChangeTime { get; set; }
}

public class ArenaLeaderboardCloudData
{
    public string EventId { get; set; }
    public string AccountId { get; set; }
    public string AccountName { get; set; }
    public AccountLoadoutDto LoadOut { get; set; }
    public int LeaderboardScore { get; set; }
    public int Rank { get; set; }
    public DateTime ChangeTime { get; set; }
    public bool IsGolden { get; set; }
    public bool IsPremium { get; set; }
}

public class ArenaLeaderboard
{
    public List<ArenaLeaderboardCloudData> Lederboard { get; set; }
    public int MemberCount { get; set; }
}

/// <summary>
/// Pairs an EventId with an IsPremium flag, the same two fields that ArenaCloudData and
/// ArenaLeaderboardCloudData carry.
/// </summary>
public class RewardableArenaLeaderboard
{
    public string EventId { get; set; }
    public bool IsPremium { get; set; }
}

/// <summary>
/// One battle inside an arena entry, linked to it by ArenaId and identified by BattleId, with the
/// character used and the battle time.
/// </summary>
public class ArenaBattleCloudData
{
    public int ArenaId { get; set; }
    public string CharacterId { get; set; }
    public DateTime Date { get; set; }
    public int BattleId { get; set; }
    public DateTime ChangeTime { get; set; }

    /// <summary>
    /// These counters default to 0, so a record built without them reports no crown, score,
    /// trophies, result or borrow type.
    /// </summary>
    public int Crown { get; set; } = 0;

    public int Score { get; set; } = 0;

    public int Trophies { get; set; } = 0;

    public int MatchResult { get; set; } = 0;
    public int CharacterBorrowType { get; set; } = 0;
}
