
/*
 * Row of the Stats table, describing a stat's category, stacking type, value type, value format id
 * and name id.
 */
namespace Common.Dto.GameData;

public class StatGameData : IGameData
{
    public const string TableName = "Stats";
    
    public string StatID { get; set; }
    public string Category { get; set; }
    public string StackingType { get; set; }
    public string ValueType { get; set; }
    public string ValueFormatID { get; set; }
    public string NameID { get; set; }
}
