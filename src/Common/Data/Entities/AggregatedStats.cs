/*
 * Aggregated statistic values bucketed by day, week or month, with enums that tag each row's
 * statistic and range.
 */
namespace Common.Data.Entities
{
    public class AggregatedDateRangeValue
    {
        public int Id { get; set; }

        public AggValuesType DataType { get; set; }
        
        public AggDateRangeType DateRangeType { get; set; }
        
        public DateTime DateTime { get; set; }
        
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Underlying values follow declaration order from zero, so inserting or reordering members
    /// changes any stored numbers.
    /// </summary>
    public enum AggValuesType
    {
        BtlLdrRg1W,
        BtlLdrRg1M,
        NftsSndW,
        NftsSndM,
        BtlCncW,
        BtlCncM,
        BtlCltW,
        BtlCltM
    }

    public enum AggDateRangeType
    {
        Day,
        Week,
        Month
    }
}
