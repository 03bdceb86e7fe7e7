/*
 * JSON shape of one running session in the orchestration API's session list. It holds the id,
 * image, location, host, created value, port object and labels. Port binds to a type with no
 * members, so any port fields in the reply are dropped.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.Orchestration.Models
{
    [System.Serializable]
    public class ActiveGameyeSession
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("created")]
        public long Created { get; set; }

        [JsonProperty("port")]
        public ActiveSessionPort Port { get; set; }

        [JsonProperty("labels")]
        public Dictionary<string, string> Labels { get; set; }
    }
}
