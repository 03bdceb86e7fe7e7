/*
 * Stores the LocationRequirements text for a BuildId and HostProvider, as one plain string.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext
{
    public class OrchestrationLocationRequirement
    {
        public string BuildId { get; set; }
        public EnumHostingProvider HostProvider { get; set; }

        public string LocationRequirements { get; set; }
    }
}
