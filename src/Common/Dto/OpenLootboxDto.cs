/*
 * Lootbox opening request: the lootbox id and a flag to open all.
 */
namespace Common.Dto;

public class OpenLootboxDto
{
    public string LootboxId { get; set; }
    public bool OpenAll { get; set; }
}
