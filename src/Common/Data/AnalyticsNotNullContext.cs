/*
 * EF Core context that reuses AnalyticsContext's model but is configured through its own typed
 * options.
 */
using Common.SingularContext;
using Microsoft.EntityFrameworkCore;

namespace Common.Data
{
    public class AnalyticsNotNullContext : AnalyticsContext
    {
        public AnalyticsNotNullContext(DbContextOptions<AnalyticsNotNullContext> options) :
            base(options)
        {
        }
    }
}
