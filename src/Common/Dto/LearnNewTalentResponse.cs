/*
 * Response to learning a talent, with inventory changes, the updated character and the new
 * talent's record.
 */
using static VerkoSdk.VerkoClient;

namespace Common.Dto;

public class LearnNewTalentResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
    public NFTCharacterData Character { get; set; }
    public CharacterTalentCloudData Talent { get; set; }
}
