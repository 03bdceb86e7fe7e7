/*
 * Shapes for hatching characters. Starting a hatch names a character, an item and a slot, and
 * revealing a hatch names the character and the slot. Both replies return the hatching record and
 * inventory changes. The record ties the hatch to its owner, end date, species and rarity, and
 * holds the resulting character both as an integer id and as NFT character data. The batch request
 * lists character ids whose hatched records are returned as a list.
 */
using System;
using System.Collections.Generic;
using Common.Dto.Store;
using static VerkoSdk.VerkoClient;

namespace Common.Dto {
    public class CharacterHatchingCloudData {
        public string ParentCharacterId { get; set; }
        public int Slot { get; set; }
        public string ItemId { get; set; }
        public DateTime EndDate { get; set; }
        public string Species { get; set; }
        public string Rarity { get; set; }
        public string OwnerAccountId { get; set; }
        /// <summary>
        /// This id is an integer, unlike the string character ids in the request types.
        /// </summary>
        public int CharacterId { get; set; }
        public NFTCharacterData Character { get; set; }
    }

    public class StartCharacterHatchingResponse : BaseResponse {
        public CharacterHatchingCloudData CharacterHatching { get; set; }
        public InventoryChanges InventoryChanges { get; set; }
    }
    
    public class StartCharacterHatchingRequest {
        public string CharacterId { get; set; }
        public string ItemId { get; set; }
        public int Slot { get; set; }
    }
    
    public class RevealCharacterHatchingResponse : BaseResponse {
        public CharacterHatchingCloudData CharacterHatching { get; set; }
        public InventoryChanges InventoryChanges { get; set; }
    }
    
    public class RevealCharacterHatchingRequest {
        public string CharacterId  { get; set; }
        public int Slot  { get; set; }
    }
    
    public class GetHatchedCharacterInfosResponse : BaseResponse {
        public List<CharacterHatchingCloudData> HatchedCharacters { get; set; }
    }
    
    public class GetHatchedCharacterInfosRequest {
        public List<string> CharacterIds { get; set; }
    }
}
