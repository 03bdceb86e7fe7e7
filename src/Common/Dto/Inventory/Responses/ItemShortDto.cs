namespace Common.Dto.Inventory.Responses;

/// <summary>
/// Short catalogue entry of a game item.
/// </summary>
public class ItemShortDto
{
    public string Id { get; set; }
    public bool IsTradable { get; set; }
    public string ItemCategory { get; set; }
    public string ItemName { get; set; }
}
