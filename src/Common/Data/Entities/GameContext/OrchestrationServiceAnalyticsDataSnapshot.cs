/*
 * Stores a Count for one EnumServerState value at a location, build, hosting provider and event,
 * stamped with a UTC timestamp.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext
{
    /// <summary>
    /// The first index orders UtcTimestamp, Location, Build for time-range queries narrowed by
    /// place and build. The second lets HostProvider be filtered on its own.
    /// </summary>
    [Index(nameof(UtcTimestamp), nameof(Location), nameof(Build), Name = "IX_AnalyticsDataSnapshot_UtcTime_Location_Build")]
    [Index(nameof(HostProvider), Name = "IX_OrchestrationServiceAnalyticsDataSnapshot_HostProvider")]
    public class OrchestrationServiceAnalyticsDataSnapshot
    {
        [Key]
        public int Id { get; set; }
        public DateTime UtcTimestamp { get; set; }
        public string Location { get; set; }
        public string Build { get; set; }

        public EnumHostingProvider HostProvider { get; set; }
        public EnumServerState State { get; set; }
        public string EventId { get; set; }
        public int Count { get; set; }
    }
}
