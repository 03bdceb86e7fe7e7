/*
 * Holds a key and its associated data, both as plain strings.
 */
namespace WelsaLor.Model.Dto.SessionInfo;

public class GameAssetsDto
{
    public string Key { get; set; }
    public string Data { get; set; }
}
