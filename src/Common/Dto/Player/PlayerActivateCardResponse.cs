/*
 * Pairs the NFT character data with a list of inventory item amount changes.
 */
using VerkoSdk;

namespace Common.Dto.Player;

public class PlayerActivateCardResponse
{
    public VerkoClient.NFTCharacterData Nft { get; set; }
    public List<ItemAmount> InventoryDelta { get; set; }
}
