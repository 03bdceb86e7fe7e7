/*
 * A game item row with name, category, rarity, color and tradability. Its nested Conversion row
 * turns FromItemAmount of one item into ToItemAmount of another under a ReasonID.
 */
namespace Common.Dto.GameData;

public class GameItem : IGameData
{
    public const string TableName = "GameItems";
    public string ItemID { get; set; }
    public string NameID { get; set; }
    public string Category { get; set; }
    public bool IsTradable { get; set; }
    public string Rarity { get; set; }
    public string Color { get; set; }
    public string DescriptionID { get; set; }

    public class Conversion : IGameData
    {
        public const string TableName = "GameItems.Conversion";
        public string ReasonID { get; set; }
        public string FromItemID { get; set; }
        public int FromItemAmount { get; set; }
        public string ToItemID { get; set; }
        public int ToItemAmount { get; set; }
    }
}
