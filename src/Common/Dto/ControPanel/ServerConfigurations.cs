/*
 * Request models for server location settings, each tied to a hosting provider and a build id.
 * LocationConfiguration holds the active session count and the current and target standby counts
 * for one location. The insert model carries one such entry, and the update model carries a list
 * of them. The delete model names only the location to remove.
 */
using System.Collections.Generic;

namespace Common.Dto.ControPanel
{
    public class LocationConfiguration
    {
        public string Location { get; set; }
        public int ActiveSessionsCount { get; set; }
        public int CurrentStandbyCount { get; set; }
        /// <summary>
        /// TargetStandbyCount sits beside CurrentStandbyCount, so one entry shows both the present
        /// and the wanted value.
        /// </summary>
        public int TargetStandbyCount { get; set; }
    }

    public class ServerConfigurationToDeleteModel
    {
        public string LocationToRemove { get; set; }
        public EnumHostingProvider HostProvider { get; set; }
        public string BuildId { get; set; }
    }

    public class ServerConfigurationToInsertModel
    {
        public LocationConfiguration LocationConfiguration { get; set; }
        public EnumHostingProvider HostProvider { get; set; }
        public string BuildId { get; set; }
    }

    public class ServerConfigurationToUpdateModel
    {
        public List<LocationConfiguration> LocationsConfiguration { get; set; }
        public EnumHostingProvider HostProvider { get; set; }
        public string BuildId { get; set; }
    }
}
