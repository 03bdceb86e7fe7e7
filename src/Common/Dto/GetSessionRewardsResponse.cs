using System.Collections.Generic;

namespace Common.Dto;

/// <summary>
/// Per-match reward summary sent after a session ends.
/// </summary>
public class GetSessionRewardsResponse : BaseResponse
{
  public string EventId { get; set; }  
  public int MatchResult { get; set; }
  public int PlayerPlacement { get; set; }
  public List<ItemAmount> Rewards { get; set; }
  public List<EarnedLootboxCloudData> EarnedLootboxRewards { get; set; }
  public List<WeaponChanges> WeaponChanges { get; set; }
  public List<BattlePassChanges> BattlePassChanges { get; set; }
  /// <summary>
  /// Initialised to an empty list so callers can append without a null check.
  /// </summary>
  public List<ArenaScoreType> ArenaScores { get; set; } = new List<ArenaScoreType>();
  public int ArenaTrophy { get; set; }
  public int ArenaScore { get; set; }
  public int AllArenaCrown { get; set; }
  public int AllArenaTrophy { get; set; }
  public int AllArenaScore { get; set; }
  /// <summary>
  /// Initialised to an empty list so callers can append without a null check.
  /// </summary>
  public List<ArenaCrownReward> ArenaCrownRewards { get; set; } = new List<ArenaCrownReward>();
  public int BattlePassTokenReward { get; set; }
  public int BattlePassTokenDoublerReward { get; set; }
  /// <summary>
  /// A single lootbox reward, separate from the EarnedLootboxRewards list.
  /// </summary>
  public EarnedLootboxCloudData EarnedLootboxReward{ get; set; }
}

/// <summary>
/// Amount and RewardXP are separate values; each is tagged with its Reason.
/// </summary>
public class XPReward
{
  public XPRewardType Reason { get; set; }
  public int Amount { get; set; }
  public int RewardXP { get; set; }
}

public class ArenaScoreType
{
  public ScoreType Reason { get; set; }
  public int Amount { get; set; }
}

public class ArenaCrownReward
{
  public ArenaCrownRewardType Reason { get; set; }
  public int Amount { get; set; }
}

/// <summary>
/// All fields are deltas to apply to the stored weapon, not absolute values.
/// </summary>
public class WeaponChanges
{
  public long WeaponId { get; set; }
  public int XPDelta { get; set; }
  public int LevelDelta { get; set; }
  public decimal WearDelta { get; set; }
}

/// <summary>
/// Why an arena score was granted. No member is referenced in this code; the values are set by
/// the game server that reports the session.
/// </summary>
public enum ScoreType
{
}

/// <summary>
/// Why an XP reward was granted; values come from the game server.
/// </summary>
public enum XPRewardType
{
}

/// <summary>
/// Why an arena crown reward was granted; values come from the game server.
/// </summary>
public enum ArenaCrownRewardType
{
}
