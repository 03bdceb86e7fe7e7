// Stand-in for the Google Play Developer API (AndroidPublisher v3) client library, which no package
// registry serves. No billing service stands behind it: every purchase token reads as not paid
// unless a test has recorded a purchase for it. Written from this repository's callers.

using System.Collections.Concurrent;
using Google.Apis.AndroidPublisher.v3.Data;
using Google.Apis.Services;

namespace Google.Apis.AndroidPublisher.v3;

/// <summary>Entry point of the Google Play Developer API.</summary>
public class AndroidPublisherService
{
    // Purchases recorded by tests, per (package name, product id, purchase token).
    private static readonly ConcurrentDictionary<(string PackageName, string ProductId, string Token), ProductPurchase> RecordedPurchases = new();

    /// <summary>OAuth scopes of the API.</summary>
    public static class Scope
    {
        /// <summary>View and manage the Google Play Developer account.</summary>
        public const string Androidpublisher = "https://www.googleapis.com/auth/androidpublisher";
    }

    /// <param name="initializer">Client settings (credential, application name); kept for the call shape only.</param>
    /// <exception cref="ArgumentNullException"><paramref name="initializer"/> is null.</exception>
    public AndroidPublisherService(BaseClientService.Initializer initializer)
    {
        ArgumentNullException.ThrowIfNull(initializer);
        Purchases = new PurchasesResource();
    }

    /// <summary>The purchases resource.</summary>
    public PurchasesResource Purchases { get; }

    /// <summary>
    /// For tests only; the program never calls it. Makes later lookups of this package, product
    /// and token answer with a copy of <paramref name="purchase"/> (for a paid purchase, set
    /// PurchaseState to 0 and the OrderId the receipt carries). A later call for the same key
    /// replaces the earlier one.
    /// </summary>
    /// <exception cref="ArgumentNullException">An argument is null.</exception>
    public static void RecordPurchaseForTest(string packageName, string productId, string token, ProductPurchase purchase)
    {
        ArgumentNullException.ThrowIfNull(packageName);
        ArgumentNullException.ThrowIfNull(productId);
        ArgumentNullException.ThrowIfNull(token);
        ArgumentNullException.ThrowIfNull(purchase);
        RecordedPurchases[(packageName, productId, token)] = Copy(purchase);
    }

    // A purchase recorded for the key, or else one in state 1 (cancelled): not paid.
    internal static ProductPurchase Lookup(string packageName, string productId, string token)
    {
        if (packageName != null && productId != null && token != null
            && RecordedPurchases.TryGetValue((packageName, productId, token), out var recorded))
        {
            return Copy(recorded);
        }

        return new ProductPurchase { PurchaseState = 1 };
    }

    private static ProductPurchase Copy(ProductPurchase purchase)
    {
        return new ProductPurchase { PurchaseState = purchase.PurchaseState, OrderId = purchase.OrderId };
    }
}
