
/*
 * Row of the RewardPool table: a reward type and id, optional minimum and maximum amounts, a
 * decimal chance and an RNG method name.
 */
namespace Common.Dto.GameData;

public class RewardPool : IGameData
{
    public const string TableName = "RewardPool";
    
    public string ID { get; set; }

    public string RNGMethod { get; set; }

    public string RewardType { get; set; }
    public string RewardID { get; set; }
    public int? AmountMin { get; set; }
    public int? AmountMax { get; set; }
    public decimal Chance { get; set; }
}
