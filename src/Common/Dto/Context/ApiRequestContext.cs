/*
 * Request options: a date range id, a page size, a start position and search text.
 */
namespace Common.Dto.Context
{
    public class ApiRequestContext
    {
        public int DateRangeId { get; set; }
        
        public int PageSize { get; set; }
        
        public int Start { get; set; }
        
        public string Search { get; set; }
    }
}
