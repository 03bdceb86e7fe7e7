/*
 * Entity for a named date period with From and To bounds and two flags marking it current.
 * DateOrder is neither mapped to the database nor written by Newtonsoft JSON.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Common.Data.Entities;

public class DateRange
{
    [Key]
    public int Id { get; set; }
    public string Name { get; set; }
    public bool IsCurrent { get; set; }
    public bool IsCurrentForReward { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
    [JsonIgnore]
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int DateOrder { get; set; }
}
