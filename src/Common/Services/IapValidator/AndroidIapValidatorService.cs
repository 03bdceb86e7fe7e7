/*
 * Validates Android in-app purchase receipts. IsValid first rejects receipts already recorded: by
 * receipt hash in Operations, then by external transaction id in IAPTransactions. It then unwraps
 * the receipt's nested JSON layers, cross-checks their fields, and asks the Google Play Android
 * Publisher API for the purchase by package, product and token. Only a zero purchase state and a
 * matching order id give Successful, each other check returns its own status, and any exception
 * becomes InternalException. GetIapExternalTransactionId reuses the same first two JSON layers to
 * pull out only the transaction id.
 */
using System.Security.Cryptography;
using Common.Data.Entities;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Google.Apis.Auth.OAuth2;
using Google.Apis.AndroidPublisher.v3;
using Google.Apis.Services;
using Newtonsoft.Json;
using static IAPValidator;

namespace Common.Services.IapValidator
{
    public class AndroidIapValidatorService : IIapValidatorService
    {
        private IConfiguration config { get; set; }
        private ILogger<AndroidIapValidatorService> logger { get; set; }
        /// <summary>
        /// Holds a scope factory; IsValid creates and disposes one scope per call.
        /// </summary>
        private IServiceScopeFactory serviceScope { get; set; }

        public AndroidIapValidatorService(IConfiguration config, ILogger<AndroidIapValidatorService> logger, IServiceScopeFactory serviceScope)
        {
            this.logger = logger;
            this.config = config;
            this.serviceScope = serviceScope;
        }

        public string GetIapExternalTransactionId(string receipt)
        {
            try
            {
                // The incoming string is JSON whose receipt property is itself a JSON string, so
                // it takes two deserializations to reach TransactionID. Malformed input is logged
                // and gives null.
                var parsedReceipt = JsonConvert.DeserializeObject<ReceiptData>(receipt);
                var androidReceipt = JsonConvert.DeserializeObject<AndroidReceipt>(parsedReceipt.receipt);
                return androidReceipt.TransactionID;
            }
            catch (Exception e)
            {
                logger.LogError($"[GetIapExternalTransaction] failed to get external Tx Id\nError - {e} Receipt - {receipt}");
                return null;
            }
        }

        public async Task<EnumReceiptValidationStatus> IsValid(string receipt)
        {
            try
            {
                // Disposing the scope also disposes the GameContext resolved from it.
                using (var scope = serviceScope.CreateScope())
                {
                    GameContext gameContext = scope.ServiceProvider.GetService<GameContext>();

                    // The hash is taken over the raw receipt text, so this catches the exact same
                    // string being submitted again as an earlier ReceiptPayment operation.
                    string hash = WelsaLor.Services.StoreService.GetReceiptHash(receipt);
                    if ((await gameContext.Operations.Where(x => x.Type == EnumOperationType.ReceiptPayment).Where(x => x.Item == hash).FirstOrDefaultAsync()) != null)
                    {
                        logger.LogError($"[IsValid] This receipt is already validated\nReceipt = {receipt}");
                        return EnumReceiptValidationStatus.DuplicatedReceipt;
                    }

                    var parsedReceipt = JsonConvert.DeserializeObject<ReceiptData>(receipt);
                    var androidReceipt = JsonConvert.DeserializeObject<AndroidReceipt>(parsedReceipt.receipt);
                    // Catches the same purchase arriving in different wrapper text, where the hash
                    // differs but the transaction id matches a stored IAPTransaction.
                    if (gameContext.IAPTransactions.Where(x => x.ExternalTransactionId == androidReceipt.TransactionID).FirstOrDefault() != null)
                    {
                        logger.LogError($"[IsValid] The receipt with this external Id is already validated\nReceipt = {JsonConvert.SerializeObject(androidReceipt)}");
                        return EnumReceiptValidationStatus.DuplicatedExternalTransactionId;
                    }

                    // Payload is a third JSON layer, and its json property is a fourth, giving
                    // outer wrapper, receipt, Payload and json in turn.
                    var androidPayload = JsonConvert.DeserializeObject<AndroidPayload>(androidReceipt.Payload);
                    var androidPayloadJson = JsonConvert.DeserializeObject<AndroidJson>(androidPayload.json);
                    //Obfuscation check
                    if (androidPayloadJson.purchaseToken != androidReceipt.TransactionID)
                    {
                        // Reached when the token in the innermost json differs from the receipt's
                        // TransactionID, so the layers do not describe the same purchase.
                        logger.LogError($"[IsValid] PurchaseToken != TransactionID");
                        return EnumReceiptValidationStatus.ValidationError;
                    }

                    // The product id inside the innermost json must equal the productID the client
                    // put in the outer wrapper.
                    if (androidPayloadJson.productId != parsedReceipt.productID)
                    {
                        logger.LogError($"[IsValid] Product Ids do not match {parsedReceipt.productID} - {androidPayloadJson.productId}");
                        return EnumReceiptValidationStatus.ValidationError;
                    }

                    // Queries the store with values from the innermost json. A null result means
                    // the call failed and was already logged in GetProductPurchase.
                    var r = await GetProductPurchase(androidPayloadJson.packageName, androidPayloadJson.productId, androidPayloadJson.purchaseToken);
                    if (r == null)
                    {
                        return EnumReceiptValidationStatus.ValidationError;
                    }

                    //purchaseState - The purchase state of the order. Possible values are: 0. Purchased, 1. Canceled
                    if (r.PurchaseState != 0)
                    {
                        // Any non-zero value is rejected here, not only the canceled value.
                        logger.LogError($"[IsValid] Product Purchase State is {r.PurchaseState}\nReceipt = {JsonConvert.SerializeObject(androidReceipt)}");
                        return EnumReceiptValidationStatus.ValidationError;
                    }

                    // The last check: the order id the store returns must match the one in the
                    // receipt.
                    if (!VerifyProductPurchase(r, androidPayloadJson))
                    {
                        return EnumReceiptValidationStatus.ValidationError;
                    }

                    logger.LogInformation($"[IsValid] Verified TX - " + androidReceipt.TransactionID);
                    return EnumReceiptValidationStatus.Successful;
                }
            }
            catch (Exception e)
            {
                logger.LogError($"[IsValid] {e}\nReceipt - {receipt}");
                return EnumReceiptValidationStatus.InternalException;
            }
        }

        /// <summary>
        /// Compares OrderId only, using ordinal, case-sensitive string equality.
        /// </summary>
        private bool VerifyProductPurchase(Google.Apis.AndroidPublisher.v3.Data.ProductPurchase productPurchase, AndroidJson androidJson)
        {
            try
            {
                if (productPurchase.OrderId != androidJson.orderId)
                {
                    // Fake order
                    return false;
                }

                // Validation Passed
                return true;
            }
            catch (Exception e)
            {
                logger.LogError($"[VerifyProductPurchase] {e}\n productPurchaseToken - {androidJson.purchaseToken}");
                return false;
            }
        }


        private async Task<Google.Apis.AndroidPublisher.v3.Data.ProductPurchase> GetProductPurchase(string packageName, string productId, string purchaseToken)
        {
            try
            {
                // The config value is expected to be a base64-encoded service account key and is
                // decoded on every call. A missing value makes FromBase64String throw, which ends
                // in null below.
                byte[] bytes = Convert.FromBase64String(config.GetValue<string>("google_api_access_base_64"));
                using MemoryStream googleApiAccessMemoryStream = new MemoryStream(bytes);


                var credentials = GoogleCredential
                    .FromStream(googleApiAccessMemoryStream)
                    .CreateScoped(AndroidPublisherService.Scope.Androidpublisher);

                // The as cast yields null when the key does not describe a service account
                // credential.
                var serviceAccountCredential = credentials.UnderlyingCredential as ServiceAccountCredential;

                // A new client is built for every request.
                var service = new AndroidPublisherService(new Google.Apis.Services.BaseClientService.Initializer()
                {
                    HttpClientInitializer = serviceAccountCredential,
                    ApplicationName = "WelsaLor"
                });
                var request = service.Purchases.Products.Get(packageName, productId, purchaseToken);
                // Asks for every field of the ProductPurchase resource so that PurchaseState and
                // OrderId come back populated for the checks in IsValid.
                request.Fields = "*";
                return await request.ExecuteAsync();
            }
            catch (Exception e)
            {
                // Network, auth or lookup failures all end here as null, which IsValid maps to
                // ValidationError.
                logger.LogError($"[GetProductPurchase] {e}\nPurchaseToken - {purchaseToken}");
                return null;
            }
        }
    }
}
