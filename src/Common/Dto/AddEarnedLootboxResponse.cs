/*
 * Response to adding an earned lootbox, carrying the resulting lootbox slot state.
 */
namespace Common.Dto;

public class AddEarnedLootboxResponse : BaseResponse
{
    public EarnedLootboxCloudData Lootbox { get; set; }
}
