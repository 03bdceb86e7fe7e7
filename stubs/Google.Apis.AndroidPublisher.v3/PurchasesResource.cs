// Stand-in for the Google Play Developer API (AndroidPublisher v3) client library, which no package
// registry serves. No billing service stands behind it: every purchase token reads as not paid
// unless a test has recorded a purchase for it. Written from this repository's callers.

using Google.Apis.AndroidPublisher.v3.Data;

namespace Google.Apis.AndroidPublisher.v3;

/// <summary>The "purchases" resource.</summary>
public class PurchasesResource
{
    internal PurchasesResource()
    {
        Products = new ProductsResource();
    }

    /// <summary>In-app product purchases.</summary>
    public ProductsResource Products { get; }

    /// <summary>The "purchases.products" resource.</summary>
    public class ProductsResource
    {
        internal ProductsResource()
        {
        }

        /// <summary>Builds a request for the purchase state of an in-app product purchase.</summary>
        public GetRequest Get(string packageName, string productId, string token)
        {
            return new GetRequest(packageName, productId, token);
        }

        /// <summary>Reads one in-app product purchase.</summary>
        public class GetRequest
        {
            private readonly string packageName;
            private readonly string productId;
            private readonly string token;

            internal GetRequest(string packageName, string productId, string token)
            {
                this.packageName = packageName;
                this.productId = productId;
                this.token = token;
            }

            /// <summary>
            /// Partial-response field selector. Accepted for the call shape; the answer always
            /// carries every field this library has, as "*" asks.
            /// </summary>
            public string Fields { get; set; }

            /// <summary>
            /// The purchase a test recorded for this package, product and token, or else one with
            /// PurchaseState 1 (cancelled) and no OrderId.
            /// </summary>
            public ProductPurchase Execute()
            {
                return AndroidPublisherService.Lookup(packageName, productId, token);
            }

            /// <summary>Same as <see cref="Execute"/>, as a completed task.</summary>
            public Task<ProductPurchase> ExecuteAsync()
            {
                return Task.FromResult(Execute());
            }
        }
    }
}
