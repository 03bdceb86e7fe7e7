/*
 * Records one load report of a game server session: build version, PhotonDc, region, provider and
 * event setup. The monitoring and player stats are held as text, and the row is stamped with
 * CreatedUtc.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext;

public class GameServerLoadStat
{
    [Key]
    public int Id { get; set; }
    public string BuildVersion { get; set; }
    public string PhotonDc { get; set; }
    public string Region { get; set; }
    public string Provider { get; set; }
    public string SessionId { get; set; }
    public string MonitoringStat { get; set; }
    public string PlayersStat { get; set; }
    public string EventSetupName { get; set; }
    public int EventSetupId { get; set; }
    public DateTime CreatedUtc { get; set; }
}
