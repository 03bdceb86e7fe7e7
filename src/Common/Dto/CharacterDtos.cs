/*
 * Character payloads: upgrading returns the updated character and inventory changes, and buying a
 * free character takes its id. Borrowing returns the character, the borrowing event record,
 * inventory changes and the character's talents. Two lookups report whether borrowing is allowed
 * and which character is borrowed.
 */
using System.Collections.Generic;
using static VerkoSdk.VerkoClient;

namespace Common.Dto;

public class UpgradeCharacterResponse : BaseResponse
{
    public NFTCharacterData Nft { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

public class BuyFreeCharacterResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
}

public class BuyFreeCharacterRequest
{
    public string CharacterId { get; set; }
}

public class BorrowCharacterResponse : BaseResponse
{
    public NFTCharacterData Nft { get; set; }
    public BorrowingEventCloudData BorrowingEvent { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
    public List<CharacterTalentCloudData> CharacterTalents { get; set; }
}

public class CanBorrowResponse : BaseResponse
{
    public bool CanBorrow { get; set; }
}

public class GetBorrowedCharacterResponse : BaseResponse
{
    public NFTCharacterData Nft { get; set; }
}
