/*
 * A row of the Announcements game-data table: platform, UTC start and end times, content text and
 * an enabled flag.
 */
using System;

namespace Common.Dto.GameData;

public class Announcements : IGameData
{
    public const string TableName = "Announcements";
    public string Platform { get; set; }
    public DateTime StartTimeUTC { get; set; }
    public DateTime EndTimeUTC { get; set; }
    public string Content { get; set; }
    public bool IsEnabled { get; set; }
}
