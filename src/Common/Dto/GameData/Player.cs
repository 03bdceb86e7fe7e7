
/*
 * Row types for two career milestone tables. Career maps the points required to a content type and
 * value. Career2 instead adds an optional lootbox level, two unlock type/value pairs and a
 * one-time reward pool id.
 */
namespace Common.Dto.GameData;

public class Player
{
    public class Career : IGameData
    {
        public const string TableName = "Player.Career";

        public string MilestoneID { get; set; }
        public int PointsRequired { get; set; }
        public string ContentType { get; set; }
        public string ContentValue { get; set; }
    }
    
    public class Career2 : IGameData
    {
        public const string TableName = "Player.Career2";

        public string MilestoneID { get; set; }
        public int PointsRequired { get; set; }
        
        public int? LootboxLevel { get; set; }
        public string UnlockType_1 { get; set; }
        public string UnlockValue_1 { get; set; }
        public string UnlockType_2 { get; set; }
        public string UnlockValue_2 { get; set; }
        
        public string OneTimeRewardPoolID { get; set; }
    }
}
