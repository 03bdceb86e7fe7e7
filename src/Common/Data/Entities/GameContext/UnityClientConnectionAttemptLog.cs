/*
 * Records one client connection attempt: the session and account, the runtime platform, the host
 * region, the IP-based country and region, the network start result, the connection type, and a
 * UTC timestamp.
 */
namespace Common.Data.Entities.GameContext;

using System.ComponentModel.DataAnnotations;

public class UnityClientConnectionAttemptLog
{
    [Key]
    public int Id { get; set; }

    public string SessionId { get; set; }

    public string AccountId { get; set; }
    
    public EnumRuntimePlatform RuntimePlatform { get; set; }

    public string HostRegion { get; set; }

    public string IpCountry { get; set; }

    public string IpRegion { get; set; }

    public EnumNetworkStartResult NetworkStartResult { get; set; }

    public EnumConnectionType ConnectionType { get; set; }

    public DateTime UtcTimestamp { get; set; }
}
