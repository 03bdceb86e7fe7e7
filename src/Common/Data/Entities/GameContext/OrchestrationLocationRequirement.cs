using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext
{
    /// <summary>
    /// Location requirements for one build and hosting provider pair.
    /// </summary>
    public class OrchestrationLocationRequirement
    {
        public string BuildId { get; }
        public EnumHostingProvider HostProvider { get; }

        public string LocationRequirements { get; set; }
    }
}
