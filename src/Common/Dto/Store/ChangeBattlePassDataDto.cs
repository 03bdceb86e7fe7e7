/*
 * Holds battle pass tokens to change and a doubler flag. The parameterless constructor starts an
 * empty list. The other constructor stores the list it is given, even when that list is null.
 */
namespace Common.Dto.Store;

public class ChangeBattlePassDataDto
{
    public ChangeBattlePassDataDto()
    {
        BattlePassTokens = new();
    }

    public ChangeBattlePassDataDto(List<GameBattlePassDto> BattlePassTokens, bool IsBattlePassDoublerEnabled = false)
    {
        this.BattlePassTokens = BattlePassTokens;
        this.IsBattlePassDoublerEnabled = IsBattlePassDoublerEnabled;
    }

    public bool IsBattlePassDoublerEnabled { get; set; } = false;
    public List<GameBattlePassDto> BattlePassTokens { get; set; }
}
