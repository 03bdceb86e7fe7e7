/*
 * Stores timings for one FunctionEndpoint at a Timestamp, split by IsError: Min, Median50,
 * Median95 and Max, plus Calls and ExpiredCalls counts.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class FunctionsStopwatchStats
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The attribute names FunctionEndpointId, so that int column holds the relation and
        /// FunctionEndpoint is loaded through it.
        /// </summary>
        [ForeignKey("FunctionEndpointId")]
        public FunctionEndpoint FunctionEndpoint { get; set; }
        public int FunctionEndpointId { get; set; }

        public bool IsError { get; set; }
        public DateTime Timestamp { get; set; }

        public int Min { get; set; }
        public int Median50 { get; set; }
        public int Median95 { get; set; }
        public int Max { get; set; }
        public int Calls { get; set; }
        public int ExpiredCalls { get; set; }
    }
}
