/*
 * JSON body sent to start a session, naming the image, location, launch args, restart flag, labels
 * and env.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Common.Orchestration.Models
{
    [System.Serializable]
    public class StartSessionRequestBody
    {
        /// <summary>
        /// Args, Labels and env start non-null, so callers can add to them directly and env
        /// serializes as {} rather than null.
        /// </summary>
        public StartSessionRequestBody()
        {
            Args = new List<string>();
            Labels = new Dictionary<string, string>();
            env = new StartSessionRequesBodyEnv();
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("args")]
        public List<string> Args { get; set; }

        [JsonProperty("restart")]
        public bool Restart { get; set; }

        [JsonProperty("labels")]
        public Dictionary<string, string> Labels { get; set; }

        [JsonProperty("env")]
        public StartSessionRequesBodyEnv env { get; set; }
    }
}
