/*
 * Purchase request shapes. Buying a store item, an item or a bundle sends the target id with the
 * platform, the receipt, the receipt currency and the amount spent. The shop purchase instead
 * wraps those payment fields in PriceDto and adds an event id.
 */
namespace Common.Dto.Store {
    public class BuyStoreItemDto {
        public string storeItemId { get; set; }
        public string Platform { get; set; }
        public string Receipt { get; set; }
        public string ReceiptCurrency { get; set; }
        /// <summary>
        /// A decimal keeps the spent amount exact, without binary floating-point rounding.
        /// </summary>
        public decimal ReceiptSpentAmount { get; set; }
    }
    public class BuyItemDto {
        public string itemId { get; set; }
        public string Platform { get; set; }
        public string Receipt { get; set; }
        public string ReceiptCurrency { get; set; }
        public decimal ReceiptSpentAmount { get; set; }
    }
    public class BuyBundleDto {
        public string bundleId { get; set; }
        public string Platform { get; set; }
        public string Receipt { get; set; }
        public string ReceiptCurrency { get; set; }
        public decimal ReceiptSpentAmount { get; set; }
    }
        
    public class BuyShopDataDto {
        public string StoreItemId { get; set; }
        public PriceDto Price { get; set; }
        public string EventId { get; set; }
    }

    /// <summary>
    /// Holds the payment details together with device fields that are sent alongside the receipt.
    /// </summary>
    public class PriceDto {
        public string Platform { get; set; }
        public string Receipt { get; set; }
        public string ReceiptCurrency { get; set; }
        public decimal ReceiptSpentAmount { get; set; }
        public string AdvertisingID { get; set; }
        public string OsVersion { get; set; }
        public string IDFV { get; set; }
        public string ANDI { get; set; }
    }
}
