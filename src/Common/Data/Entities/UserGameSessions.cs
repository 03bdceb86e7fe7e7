/*
 * One player's result in a game session: placement, character, kills, deaths, an optional bot
 * count and the raw player list. The nested PlayerPlacement pairs a nickname with a placement.
 */
using System.Text.Json.Serialization;

namespace Common.Data.Entities;

public class UserGameSessions
{
    public DateTime? Date { get; set; }
    public string SessionId { get; set; }
    public string Nickname { get; set; }
    public string AccountId { get; set; }
    /// <summary>
    /// Status is written as the enum member name by System.Text.Json.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public OnlineStatus Status { get; set; }
    public int Placement { get; set; }
    public string CharacterID { get; set; }
    public int? BotsCount { get; set; }
    public int Kills { get; set; }
    public int Deaths { get; set; }
    public string PlayersListRaw { get; set; }

    public class PlayerPlacement
    {
        public string Nickname { get; set; }
        public int Placement { get; set; }
    }
}
