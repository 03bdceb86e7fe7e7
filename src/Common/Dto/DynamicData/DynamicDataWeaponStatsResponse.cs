namespace Common.Dto.DynamicData;

/// <summary>
/// One displayed weapon stat: its localized name and its value (int, decimal, bool or string).
/// </summary>
public class DynamicDataWeaponStatsResponse
{
    public DynamicDataWeaponStatsResponse(string name, object value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; set; }
    public object Value { get; set; }
}
