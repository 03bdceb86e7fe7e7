/*
 * Two widget payloads keyed by an AggDateRangeType. The first has an optional amount, count and
 * date. The second has an int array of range values, an array of titles and an optional date.
 */
using System;

namespace Common.Dto.ControPanel
{
    public class StatWidgetDataDto
    {
        public AggDateRangeType rangeType { get; set; }
        public int? amount { get; set; }
        public int? count { get; set; }
        
        public DateTime? date { get; set; }
    }

    public class DynamicStatWidgetDataDto
    {
        public AggDateRangeType rangeType { get; set; }
        public int[] rangeValues { get; set; }
        public string[] titles { get; set; }
        public DateTime? date { get; set; }
    }
}
