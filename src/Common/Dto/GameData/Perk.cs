
/*
 * Row of the Perks table: an ID, integer Min and Max values with decimal coefficients, and a name
 * and description.
 */
namespace Common.Dto.GameData;

public class Perk : IGameData
{
    public const string TableName = "Perks";
    
    public string ID { get; set; }
    public int Min { get; set; }
    public decimal MinKoef { get; set; }
    public int Max { get; set; }
    public decimal MaxKoef { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}
