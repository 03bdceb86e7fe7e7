/*
 * A game room: open and visible flags, event, current and maximum player counts, and lobby expiry
 * time, on top of PhotonRoomBase.
 */
using System;

namespace Common.Dto.Matchmaker;

public class PhotonGameRoom : PhotonRoomBase
{
    public bool IsOpen { get; set; }
    public bool IsVisible { get; set; }
    public string EventId { get; set; }
    public int PlayerCount { get; set; }
    public int MaxPlayerCount { get; set; }
    public DateTime LobbyExpireTimeUtc { get; set; }
}
