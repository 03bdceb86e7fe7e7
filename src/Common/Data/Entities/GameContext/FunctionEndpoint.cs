/*
 * Registers an API function by controller, endpoint, path and API version, and gives it the
 * integer Id that stopwatch stats reference.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext
{
    public class FunctionEndpoint
    {
        [Key]
        public int Id { get; set; }
        public string Controller { get; set; }
        public string Endpoint { get; set; }
        public string Path { get; set; }
        public string ApiVersion { get; set; }
    }
}
