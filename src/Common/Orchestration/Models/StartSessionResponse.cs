/*
 * Reply to a session start: the host that runs the session and its list of port mappings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Common.Orchestration.Models
{
    [System.Serializable]
    public class StartSessionResponse
    {
        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("ports")]
        public List<StartSessionResponsePorts> Ports { get; set; }
    }
}
