/*
 * Request and response shapes for buying and selecting a character skin, built around a
 * per-account record that flags whether a skin is owned and selected. Buying returns inventory
 * changes, and selecting returns the updated record.
 */
using Common.Dto.Store;

namespace Common.Dto {
    public class AccountCharacterSkinCloudData {
        public string CharacterId { get; set; }
        public string SkinId { get; set; }
        public bool Owned { get; set; }
        public bool IsSelected { get; set; }
    }
    
    public class BuyCharacterSkinResponse : BaseResponse {
        public InventoryChanges InventoryChanges { get; set; }
    }
    
    public class BuyCharacterSkinRequest {
        public string CharacterId { get; set; }
        public string SkinId { get; set; }
        /// <summary>
        /// Payment details for the purchase, using the same PriceDto as the store DTOs.
        /// </summary>
        public PriceDto Price { get; set; }
    }
    
    public class SelectCharacterSkinResponse : BaseResponse {
        public AccountCharacterSkinCloudData Skin { get; set; }
    }
    
    public class SelectCharacterSkinRequest {
        public string CharacterId { get; set; }
        public string SkinId { get; set; }
    }
}
