/*
 * Maps a Unity Analytics event into a table keyed by its EventUUID string, keeping common header
 * fields alongside the RawEvent text.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.SingularContext
{
    public class BaseUnityAnalyticsEvent
    {
        public DateTime? EventCreationTimeUtc { get; set; }
        public int? EventVersion { get; set; }
        public string? ClientVersion { get; set; }
        public string? UserID { get; set; }
        public string? SessionID { get; set; }
        public string? EventName { get; set; }
        /// <summary>
        /// The key's JSON name, eventUUID, starts lower-case, unlike the property, so the attribute
        /// fixes the written name; Newtonsoft matches names case-insensitively when reading.
        /// </summary>
        [Key, JsonProperty("eventUUID")]
        public string EventUUID { get; set; }
        public string? UnityInstallationID { get; set; }
        public string? UnityPlayerID { get; set; }
        public string? RawEvent { get; set; }
        /// <summary>
        /// Fixes the JSON name explicitly, like EventUUID above.
        /// </summary>
        [JsonProperty("VerkoUserID")]
        public string? VerkoUserID { get; set; }
        public string? UserCountry { get; set; }
        public int? SessionElapsedTime { get; set; }
        public string? Platform { get; set; }
        public string? TimezoneOffset { get; set; }
        public string? Environment { get; set; }
    }
}
