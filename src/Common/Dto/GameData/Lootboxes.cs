/*
 * Three lootbox tables: Lootbox maps an item to a reward pool, Lootbox2 adds a Level and an
 * optional TimeToOpen, and EarnedCycle lists items by Index.
 */
namespace Common.Dto.GameData;

public class Lootboxes
{
    public class Lootbox : IGameData
    {
        public const string TableName = "Lootboxes";
        public string ItemID { get; set; }
        public string RewardPoolID { get; set; }
    }

    public class Lootbox2 : IGameData
    {
        public const string TableName = "Lootboxes.Info";
        public string ItemID { get; set; }
        public int Level { get; set; }
        public string RewardPoolID { get; set; }
        /// <summary>
        /// TimeToOpen is nullable, so a row may give no opening time.
        /// </summary>
        public int? TimeToOpen { get; set; }
    }

    public class EarnedCycle : IGameData
    {
        public const string TableName = "Lootboxes.EarnedCycle";
        public int Index { get; set; }
        public string ItemID { get; set; }
    }
}
