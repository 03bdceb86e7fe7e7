
/*
 * Row of the PricePool table, giving an item id and amount together with a platform and price
 * type.
 */
namespace Common.Dto.GameData;

public class Prices : IGameData
{
    public const string TableName = "PricePool";
    
    public string ID { get; set; }

    public string Platform { get; set; }
    public string PriceType { get; set; }
    public string ItemID { get; set; }
    public int Amount { get; set; }
}
