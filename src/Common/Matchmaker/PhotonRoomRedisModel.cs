/*
 * Holds a room's name, Photon app id, version and region, its open and visible flags, its player
 * and maximum player counts, and custom properties in an untyped Hashtable.
 */
using System.Collections;

namespace Common.Matchmaker;

public class PhotonRoomRedisModel
{
    public string Name { get; set; } = null!;
    public string PhotonAppId { get; set; } = null!;
    public string PhotonVersion { get; set; } = null!;
    public string PhotonRegion { get; set; }
    public bool IsOpen { get; set; }
    public bool IsVisible { get; set; }
    public int PlayerCount { get; set; }
    public int MaxPlayerCount { get; set; }
    public Hashtable CustomProperties = new ();
}
