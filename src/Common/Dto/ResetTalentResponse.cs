/*
 * Response to a talent reset, with inventory changes, the updated character and the affected
 * talent record.
 */
using static VerkoSdk.VerkoClient;

namespace Common.Dto;

public class ResetTalentResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
    public NFTCharacterData Character { get; set; }
    public CharacterTalentCloudData Talent { get; set; }
}
