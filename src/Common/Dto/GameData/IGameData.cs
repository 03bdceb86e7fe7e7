namespace Common.Dto.GameData;

/// <summary>
/// Marks a row type of a game-data table; GameDataRepository parses only such types.
/// </summary>
public interface IGameData
{
}
