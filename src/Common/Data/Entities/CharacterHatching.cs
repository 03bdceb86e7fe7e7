/*
 * Hatching entry on a parent character by slot, naming the item used, an end date, the new
 * character's id, species and rarity.
 */
using Common.Dto;
using System.ComponentModel.DataAnnotations.Schema;
using static VerkoSdk.VerkoClient;

namespace Common.Data.Entities;

public class CharacterHatching
{
    public int ParentCharacterId { get; set; }

    [ForeignKey(nameof(ParentCharacterId))]
    public Character Character { get; set; }

    public int Slot { get; set; }

    public string ItemId { get; set; }

    public DateTime EndDate { get; set; }

    public int NewCharacterId { get; set; }
    
    public string Species { get; set; }
    
    public string Rarity { get; set; }
    
    /// <summary>
    /// Takes the parent id as a string, and the owner and new character data from the caller,
    /// because this row stores none of them in that form. NewCharacterId becomes CharacterId.
    /// </summary>
    public CharacterHatchingCloudData CreateCloudData(string parentId, string ownerAccountId, NFTCharacterData newCharacter)
    {
        return new CharacterHatchingCloudData
        {
            ParentCharacterId = parentId,
            Slot = Slot,
            ItemId = ItemId,
            EndDate = EndDate,
            Species = Species,
            Rarity = Rarity,
            CharacterId = NewCharacterId,
            OwnerAccountId = ownerAccountId,
            Character = newCharacter
        };
    }
}
