// Stand-in for the Google Play Developer API (AndroidPublisher v3) client library, which no package
// registry serves. No billing service stands behind it: every purchase token reads as not paid
// unless a test has recorded a purchase for it. Written from this repository's callers.

namespace Google.Apis.AndroidPublisher.v3.Data;

/// <summary>The state of an in-app product purchase.</summary>
public class ProductPurchase
{
    /// <summary>0 purchased, 1 cancelled, 2 pending.</summary>
    public int? PurchaseState { get; set; }

    /// <summary>The order id of the purchase.</summary>
    public string OrderId { get; set; }
}
