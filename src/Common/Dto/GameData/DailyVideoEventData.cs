/*
 * A daily video reward row: pool ID, position Index and reward ID.
 */
namespace Common.Dto.GameData;

public class DailyVideoEventData : IGameData
{
    public const string TableName = "Event.DailyVideo";
    public string PoolID { get; set; }
    public int Index { get; set; }
    public string RewardID { get; set; }
}
