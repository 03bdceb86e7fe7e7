/*
 * A daily login reward row: pool ID, position Index, type string and reward ID.
 */
namespace Common.Dto.GameData;

public class DailyLoginEventData : IGameData
{
    public const string TableName = "Event.DailyLogin";
    public string PoolID { get; set; }
    public int Index { get; set; }
    public string Type { get; set; }
    public string RewardID { get; set; }
}
