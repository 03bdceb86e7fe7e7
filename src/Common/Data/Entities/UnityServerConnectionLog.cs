/*
 * Logs one client connection to a game session: platform, connection type, hosting provider, UTC
 * time and three ping figures.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities;

public class UnityServerConnectionLog
{
    [Key]
    public int Id { get; set; }
    public string SessionId { get; set; }
    public string AccountId { get; set; }
    public string RuntimePlatform { get; set; }
    public string ConnectionType { get; set; }
    public EnumHostingProvider HostingProvider { get; set; }
    public DateTime UtcDate { get; set; }
    
    public int Ping50 { get; set; }
    public int Ping90 { get; set; }
    public int Ping95 { get; set; }
}
