/*
 * Session-list reply; the "sessions" array binds to Sessions.
 */
using Newtonsoft.Json;

namespace Common.Orchestration.Models
{
    [System.Serializable]
    public class GetActiveSessionsListResponse
    {
        [JsonProperty("sessions")]
        public List<ActiveGameyeSession> Sessions { get; set; }
    }    
}
