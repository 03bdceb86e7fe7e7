/*
 * Response to a mastery badge claim, with the updated character mastery record and inventory
 * changes.
 */
namespace Common.Dto;

public class ClaimMasteryBadgeResponse : BaseResponse
{
    public CharacterMasteryCloudData CharacterMastery { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
