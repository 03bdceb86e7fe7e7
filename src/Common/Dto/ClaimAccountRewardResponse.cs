/*
 * Response to an account reward claim, returning the updated account and the inventory changes.
 */
namespace Common.Dto;

public class ClaimAccountRewardResponse : BaseResponse
{
    public AccountData AccountData { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
