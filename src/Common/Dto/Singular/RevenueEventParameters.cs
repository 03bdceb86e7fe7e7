namespace Common.Dto.Singular;

/// <summary>
/// IAP AND Ad Revenue 을 위한 이벤트 파라미터
/// </summary>
public class RevenueEventParameters
{
    /// <summary>
    /// 항상 true userLevel event에서는 true로 보내지지 않음 
    /// </summary>
    public bool is_revenue_event { get; set; }

    /// <summary>
    /// amount ex) 99.99
    /// </summary>
    public decimal amt { get; set; }
    /// <summary>
    /// unity Analytics에서는 "USD" 고정 (iOS는 각 버전별로 Currency Type이 제각각임) 예시) "USD"
    /// </summary>
    public string cur { get; set; }

    /// <summary>
    /// Optional receipt data that goes with the purchase; null for ad revenue.
    /// </summary>
    public string? purchase_receipt { get; set; }
    public string? receipt_signature { get; set; }

    /// <summary>
    /// 고유 결제 상품 ID
    /// </summary>
    public string? purchase_product_id { get; set; }
    /// <summary>
    /// 결제에 대한 거래 id 
    /// </summary>
    public string? purchase_transaction_id { get; set; }
}
