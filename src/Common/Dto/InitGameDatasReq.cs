/*
 * Request listing game-data keys, the home-screen arguments and an optional account id to use in
 * place of the caller's.
 */
using System.Text.Json;
using Common.Data.Entities;
using Common.Dto.GameData;

namespace Common.Dto;

public class InitGameDatasReq
{
    public string[] GameDataKeys { get; set; }
    public CallHomeScreenArgs HomeScreenArgs { get; set; }
    public string OverrideAccountId { get; set; }
}
