/*
 * Nickname change response carrying the updated account data and inventory changes.
 */
namespace Common.Dto;

public class ChangeNickNameResponse : BaseResponse
{
    public AccountData AccountData { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
