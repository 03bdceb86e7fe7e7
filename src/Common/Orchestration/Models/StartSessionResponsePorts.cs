/*
 * One port mapping in a start reply: its type, the container port and the host port it maps to.
 */
using Newtonsoft.Json;

namespace Common.Orchestration.Models
{
    [System.Serializable]
    public class StartSessionResponsePorts
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("container")]
        public int Container { get; set; }

        [JsonProperty("host")]
        public int Host { get; set; }
    }
}
