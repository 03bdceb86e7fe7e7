/*
 * Response to using a race token on a character, carrying only inventory changes.
 */
namespace Common.Dto;

public class UseRaceTokenForCharacterResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
}
