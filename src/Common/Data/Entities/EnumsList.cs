/*
 * Row pairing an enum's name with one member name and its integer value.
 */
namespace Common.Data.Entities;

public class EnumsList
{
    public string EnumName { get; set; }
    public string PropertyName { get; set; }
    public int PropertyValue { get; set; }
}
