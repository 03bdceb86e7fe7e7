/*
 * A Constants table row: a string Key and a decimal Value.
 */
namespace Common.Dto.GameData
{
    public class ConstantsDto : IGameData
    {
        public const string TableName = "Constants";
        public string Key { get; set; }
        public decimal Value { get; set; }
    }
}
