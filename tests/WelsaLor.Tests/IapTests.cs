/*
 * Checks receipt validation against a Play purchase API whose answers each test records, and an
 * Apple URL that gets no answer. Receipts are built as the client sends them: a JSON envelope
 * whose receipt field is itself serialized JSON. A used receipt is simulated either by a
 * ReceiptPayment operation holding the receipt hash or by an IAP transaction holding the store
 * transaction id. The Android and iOS validators come from the registered IIapValidatorService
 * set, and the legacy IAPValidator comes from a fresh scope.
 */
using System.Security.Cryptography;
using Common;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Services.IapValidator;
using Google.Apis.AndroidPublisher.v3;
using Google.Apis.AndroidPublisher.v3.Data;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using WelsaLor.Services;

namespace WelsaLor.Tests;

[Collection("Program")]
public class IapTests
{
    private readonly ProgramFixture program;

    public IapTests(ProgramFixture program)
    {
        this.program = program;
        // The configuration belongs to the shared fixture, so the key is only written when none is
        // set yet.
        var config = program.Get<IConfiguration>();
        // A service-account key of the test's own, so the Play stand-in is asked at all (it still
        // answers unpaid unless a test records a purchase); Apple's verifyReceipt on this machine,
        // where nothing answers.
        if (string.IsNullOrEmpty(config["google_api_access_base_64"]))
            config["google_api_access_base_64"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                type = "service_account", project_id = "test", private_key_id = "test", client_id = "1",
                private_key = RSA.Create(2048).ExportPkcs8PrivateKeyPem(), client_email = "test@test.iam.gserviceaccount.com",
                token_uri = "http://127.0.0.1:9/token"
            })));
        // Both Apple URLs are set, so whichever one the validator tries fails the same way.
        config["AppleVerifyReceipt:ProductionUrl"] = config["AppleVerifyReceipt:SandboxUrl"] = "http://127.0.0.1:9/verifyReceipt";
    }

    private const string Package = "com.test.game";

    /// <summary>
    /// 32 hex characters without dashes; fresh ids keep records left by other tests from matching.
    /// </summary>
    private static string Id() => Guid.NewGuid().ToString("N");

    /// <summary>
    /// Single throws unless exactly one registered validator is of type T.
    /// </summary>
    private T Validator<T>() => program.Services.GetServices<IIapValidatorService>().OfType<T>().Single();

    // A receipt as the client sends it: {receipt, productID}, whose receipt holds the store's
    // receipt; a Play receipt's payload holds the signed purchase JSON.
    private static string Receipt(string clientProductId, object storeReceipt) =>
        JsonConvert.SerializeObject(new { receipt = JsonConvert.SerializeObject(storeReceipt), productID = clientProductId });

    /// <summary>
    /// The token serves as both TransactionID and purchaseToken, which is why the external
    /// transaction id equals the token. clientProductId defaults to the payload's product, and
    /// passing another one produces a mismatch.
    /// </summary>
    private static string AndroidReceipt(string token, string productId, string orderId, string clientProductId = null) =>
        Receipt(clientProductId ?? productId, new
        {
            Store = "GooglePlay", TransactionID = token,
            Payload = JsonConvert.SerializeObject(new
            {
                json = JsonConvert.SerializeObject(new { packageName = Package, productId, orderId, quantity = "1", purchaseToken = token }),
                signature = "signature"
            })
        });

    private static string IosReceipt(string transactionId, string productId) =>
        Receipt(productId, new { Store = "AppleAppStore", TransactionID = transactionId, Payload = "payload" });

    /// <summary>
    /// Marks the token as paid with this order id; the receipt's own order id must match it.
    /// </summary>
    private static void Paid(string productId, string token, string orderId) =>
        AndroidPublisherService.RecordPurchaseForTest(Package, productId, token, new ProductPurchase { PurchaseState = 0, OrderId = orderId });

    // Marks a receipt as used: its hash on a ReceiptPayment operation, or its store transaction id
    // on an IAP transaction.
    private Task UsedHash(string receipt) => program.WithGame(db =>
    {
        // The transaction's account id is random, so only the receipt hash ties this row to the
        // receipt.
        db.Operations.Add(new Operation
        {
            OId = Guid.NewGuid(), Type = EnumOperationType.ReceiptPayment, Item = StoreService.GetReceiptHash(receipt),
            UtcCreated = DateTime.UtcNow, UtcChanged = DateTime.UtcNow,
            Transaction = new AccountTransaction { OId = Guid.NewGuid(), AccountId = Id(), UtcCreated = DateTime.UtcNow, UtcChanged = DateTime.UtcNow }
        });
        return db.SaveChangesAsync();
    });

    private Task UsedTransaction(string externalId, EnumPlatform platform) => program.WithGame(db =>
    {
        db.IAPTransactions.Add(new IAPTransaction { ExternalTransactionId = externalId, PlatformType = platform });
        return db.SaveChangesAsync();
    });

    [Fact]
    public async Task AndroidReceiptIsValidOnlyWhenPlayAnswersPaid()
    {
        var android = Validator<AndroidIapValidatorService>();
        var (token, product, order) = (Id(), "gems_" + Id(), "GPA." + Id());
        var receipt = AndroidReceipt(token, product, order);

        // Nothing is recorded yet, so Play answers unpaid and the receipt fails validation.
        Assert.Equal(EnumReceiptValidationStatus.ValidationError, await android.IsValid(receipt));
        Paid(product, token, order);
        Assert.Equal(EnumReceiptValidationStatus.Successful, await android.IsValid(receipt));
        Assert.Equal(token, android.GetIapExternalTransactionId(receipt));
    }

    [Fact]
    public async Task AndroidChecksRefuseUsedReceiptsAndMismatchesOfAPaidPurchase()
    {
        var android = Validator<AndroidIapValidatorService>();
        // Each check draws new ids, records the purchase as paid, and optionally marks the receipt
        // used before validating. Any refusal therefore comes from the one altered detail.
        async Task<EnumReceiptValidationStatus> Check(Func<string, string, string, string> receiptOf, Func<string, Task> use = null)
        {
            var (token, product, order) = (Id(), "gems_" + Id(), "GPA." + Id());
            Paid(product, token, order);
            var receipt = receiptOf(token, product, order);
            if (use != null)
                await use(receipt);
            return await android.IsValid(receipt);
        }

        Assert.Equal(EnumReceiptValidationStatus.DuplicatedReceipt, await Check((t, p, o) => AndroidReceipt(t, p, o), UsedHash));
        Assert.Equal(EnumReceiptValidationStatus.DuplicatedExternalTransactionId,
            await Check((t, p, o) => AndroidReceipt(t, p, o), r => UsedTransaction(android.GetIapExternalTransactionId(r), EnumPlatform.Android)));
        // The client claims a product other than the one in the store payload.
        Assert.Equal(EnumReceiptValidationStatus.ValidationError, await Check((t, p, o) => AndroidReceipt(t, p, o, "gems_" + Id())));
        // The store's order id differs from the payload's.
        Assert.Equal(EnumReceiptValidationStatus.ValidationError, await Check((t, p, o) => AndroidReceipt(t, p, "GPA." + Id())));
        // Input that is not JSON ends in InternalException, not ValidationError.
        Assert.Equal(EnumReceiptValidationStatus.InternalException, await android.IsValid("{not json"));
    }

    [Fact]
    public async Task IosReceiptIsRefusedWithNoStoreAnsweringAndWhenUsed()
    {
        var ios = Validator<IosIapValidatorService>();
        var receipt = IosReceipt(Id(), "gems");
        // No Apple server answers, so a fresh receipt fails validation.
        Assert.Equal(EnumReceiptValidationStatus.ValidationError, await ios.IsValid(receipt));

        var usedHash = IosReceipt(Id(), "gems");
        await UsedHash(usedHash);
        // The duplicate statuses come back even though no store answers, so they are decided
        // without a store confirmation.
        Assert.Equal(EnumReceiptValidationStatus.DuplicatedReceipt, await ios.IsValid(usedHash));
        var usedTransaction = IosReceipt(Id(), "gems");
        await UsedTransaction(ios.GetIapExternalTransactionId(usedTransaction), EnumPlatform.IOs);
        Assert.Equal(EnumReceiptValidationStatus.DuplicatedExternalTransactionId, await ios.IsValid(usedTransaction));
    }

    [Fact]
    public async Task LegacyValidatorRefusesWhatNoStoreConfirms()
    {
        using var scope = program.Services.CreateScope();
        var validator = scope.ServiceProvider.GetRequiredService<IAPValidator>();
        async Task<(bool, int)> Validate(EnumPlatform platform, string receipt)
        {
            var result = await validator.ValidateReceipt(platform, receipt);
            // Data.Status is read even on error, so these calls return Data in both outcomes.
            return (result.IsError, result.Data.Status);
        }

        var (token, product, order) = (Id(), "gems_" + Id(), "GPA." + Id());
        var android = AndroidReceipt(token, product, order);
        // Play answers the purchase state: 1 (cancelled) for an unpaid token, which CheckReceipt
        // refuses, and 0 once the purchase is paid.
        Assert.Equal((false, 1), await Validate(EnumPlatform.Android, android));
        // Once paid, Play's purchase state is 0 and the result stays non-error.
        Paid(product, token, order);
        Assert.Equal((false, 0), await Validate(EnumPlatform.Android, android));

        // No Apple server answers: refused.
        Assert.Equal((true, (int)EnumReceiptValidationStatus.InternalException), await Validate(EnumPlatform.IOs, IosReceipt(Id(), "gems")));

        // The receipt is paid by now, yet its recorded hash still makes it a duplicate.
        await UsedHash(android);
        Assert.Equal((true, (int)EnumReceiptValidationStatus.DuplicatedReceipt), await Validate(EnumPlatform.Android, android));
        // This token was never paid; the recorded transaction id alone refuses it.
        var usedToken = Id();
        await UsedTransaction(usedToken, EnumPlatform.Android);
        Assert.Equal((true, (int)EnumReceiptValidationStatus.DuplicatedExternalTransactionId), await Validate(EnumPlatform.Android, AndroidReceipt(usedToken, product, order)));
    }
}
