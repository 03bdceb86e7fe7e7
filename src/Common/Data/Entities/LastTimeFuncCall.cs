/*
 * Row storing a function name and the time it was last called.
 */
namespace Common.Data.Entities;

public class LastTimeFuncCall
{
    public int id { get; set; }
    public string function_name { get; set; }
    public DateTime last_time_update_call { get; set; }
}
