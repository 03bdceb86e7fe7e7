/*
 * One battle pass row linking a pool, pass type and tier to a token total and a reward pool ID.
 */
namespace Common.Dto.GameData;

public class BattlePassPool : IGameData
{
    public const string TableName = "BattlePassPool";
    public string PoolID { get; set; }
    public string PassType { get; set; }
    public string TierID { get; set; }
    public int TotalTokens { get; set; }
    public string RewardPoolID { get; set; }
}
