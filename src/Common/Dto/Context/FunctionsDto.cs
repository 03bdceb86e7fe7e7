/*
 * Timing record for one routed function call: route values, path, duration in milliseconds,
 * creation time and a failure flag.
 */
using Microsoft.AspNetCore.Routing;

namespace Common.Dto.Context;

public class FunctionsDto
{
    public RouteValueDictionary PathStats { get; set; }

    public string PathString { get; set; }

    public decimal ExecutionTimeMs { get; set; }
    
    public DateTime UtcCreated { get; set; }

    public bool IsFailed { get; set; }
}
