/*
 * Two connection-log request bodies. The server form names the hosting provider with an enum and
 * gives the platform as a string. The client form reports the platform as an int, plus a host
 * region and an int network start result.
 */
using VerkoSdk;
using Common.Data.Entities;

namespace Common.Dto
{
    public class ServerLogConnectionRequest
    {
        public string SessionId { get; set; }
        public string AccountId { get; set; }
        public string RuntimePlatform { get; set; }
        public string ConnectionType { get; set; }
        public EnumHostingProvider HostingProvider { get; set; }
    }

    public class ClientLogConnectionAttemptRequest
    {
        public string SessionId { get; set; }
        public string AccountId { get; set; }
        public int RuntimePlatform { get; set; }
        public string ConnectionType { get; set; }
        public string HostRegion { get; set; }
        public int NetworkStartResult { get; set; }
    }
}
