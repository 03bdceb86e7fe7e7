/*
 * Checks in-app purchase receipts for Android and iOS and reports each outcome as an
 * IAPTransaction wrapped in an OperationResult. ValidateReceipt parses the outer receipt JSON,
 * rejects a receipt whose hash is already recorded as a ReceiptPayment operation, then hands off
 * by platform. The Android path unpacks nested JSON strings to reach package, product and purchase
 * token and asks the Google Play Developer API for the purchase state. The iOS path posts the
 * payload to Apple's verifyReceipt endpoint, trying production first and sandbox when production
 * answers 21007. Both platform paths first reject a transaction id already present in
 * IAPTransactions.
 */
using WelsaLor.Data;
using WelsaLor.Services;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using VerkoSdk;
using Google.Apis.AndroidPublisher.v3;
using Google.Apis.Auth.OAuth2;

public class IAPValidator
{
    private readonly IConfiguration config;
    private readonly ILogger<IAPValidator> logger;
    /// <summary>
    /// Resolved once in the constructor from a scope created there, so every validation made by
    /// this instance shares one context.
    /// </summary>
    private readonly GameContext gameContext;

    public IAPValidator(IConfiguration config, ILogger<IAPValidator> logger, IServiceScopeFactory serviceScopeFactory)
    {
        this.logger = logger;
        this.config = config;
        IServiceScope scope = serviceScopeFactory.CreateScope();
        this.gameContext = scope.ServiceProvider.GetService<GameContext>();
    }

    public async Task<OperationResult<IAPTransaction>> ValidateReceipt(EnumPlatform platform, string receipt)
    {
        ReceiptData receiptData;
        try
        {
            // The outer JSON supplies a nested receipt string and a productID; the productID is
            // used only on the iOS path. Any parse exception ends in Status -2 with the raw text
            // in Message.
            receiptData = JsonConvert.DeserializeObject<ReceiptData >(receipt);
        }
        catch (Exception)
        {
            logger.LogWarning($"ValidateReceipt. invalid receipt: " + receipt);
            return new OperationResult<IAPTransaction>() 
            { 
                IsError = true, 
                Message = $"Cannot parse receipt to ReceiptData - {receipt}", 
                Data = new IAPTransaction() 
                { 
                    PlatformType = platform, 
                    Status = -2 
                } 
            };
        }

        try
        {
            // The hash covers the whole raw receipt string, so only a byte-identical resubmission
            // matches here and yields Status -3. Nothing in this class records the hash, so a
            // match depends on an operation stored elsewhere.
            var hash = StoreService.GetReceiptHash(receipt);
            if ((await this.gameContext.Operations.Where(x => x.Type == EnumOperationType.ReceiptPayment).Where(x => x.Item == hash).FirstOrDefaultAsync()) != null)
            {
                return new OperationResult<IAPTransaction>()
                {
                    IsError = true,
                    Message = "This receipt is already validated",
                    Data = new IAPTransaction() 
                    { 
                        PlatformType = platform, 
                        Status = -3
                    }
                };
            }
            else if (platform == EnumPlatform.Android)
                return await ValidateAndroidReceipt(receiptData);
            else if (platform == EnumPlatform.IOs)
                return await ValidateIOSReceipt(receiptData);
            else
                return new OperationResult<IAPTransaction>()
            {
                IsError = true,
                Message = $"Unknown platform: {platform}",
                Data = new IAPTransaction()
                {
                    PlatformType = platform,
                    Status = -6
                }
            };
        }
        catch (Exception e)
        {
            // Exceptions that escape the platform paths land here, including network or parse
            // errors from the Apple call. They give Status -5, with the exception text in the
            // transaction Message.
            logger.LogError("ValidateReceipt: " + e);
            return new OperationResult<IAPTransaction>()
            {
                IsError = true,
                Message = "Internal exception",
                Data = new IAPTransaction()
                {
                    PlatformType = platform,
                    Status = -5,
                    Message = e.Message
                }
            };
        }
    }

    private async Task<OperationResult<IAPTransaction>> ValidateAndroidReceipt(ReceiptData receiptData)
    {
        AndroidReceipt rec;
        AndroidJson c;
        try
        {
            // The nested receipt is itself a JSON string holding Store, TransactionID and Payload.
            rec = JsonConvert.DeserializeObject<AndroidReceipt>(receiptData.receipt);

            // This runs before the payload is unpacked, so a known TransactionID gives Status -4
            // even when the payload would not parse.
            if (this.gameContext.IAPTransactions.Where(x => x.ExternalTransactionId == rec.TransactionID).FirstOrDefault() != null)
            {
                return new OperationResult<IAPTransaction>() 
                { 
                    IsError = true, 
                    Message = "The receipt with this external Id has been already validated" , 
                    Data = new IAPTransaction() 
                    { 
                        ExternalTransactionId = rec.TransactionID, 
                        PlatformType = EnumPlatform.Android, 
                        Status = -4
                    }
                };
            }

            // Payload is one more JSON string, and its json field is another, so there are three
            // layers of string-embedded JSON. A failure or null at any layer throws and is
            // reported as Status -2.
            var androidPayload = JsonConvert.DeserializeObject<AndroidPayload>(rec.Payload);
            c = JsonConvert.DeserializeObject<AndroidJson>(androidPayload.json);
        }
        catch
        {
            return new OperationResult<IAPTransaction>() 
            { 
                IsError = true, 
                Message = $"Cannot parse value(s) from receipt field - {receiptData.receipt}", 
                Data = new IAPTransaction() 
                { 
                    PlatformType = EnumPlatform.Android, 
                    Status = -2
                } 
            };
        }

        // Status becomes Google's purchase state, or -1 when the call fails or returns no state.
        // In that case Message carries any exception text.
        var res = GetProductPurchase_TryAgain(c.packageName, c.productId, c.purchaseToken);
        return new OperationResult<IAPTransaction>() { IsError = res.IsError, Data = new IAPTransaction() { ExternalTransactionId = rec.TransactionID, PlatformType = EnumPlatform.Android, Status = res.Data, Message = res.Message } };
    }

    /// <summary>
    /// Builds the service-account credential on every call from base64-encoded key JSON kept under
    /// config key google_api_access_base_64. It returns the purchase state in Data, or -1 with
    /// IsError set.
    /// </summary>
    public OperationResult<int> GetProductPurchase_TryAgain(string packageName, string productId, string purchaseToken)
    {
        try
        {
            ServiceAccountCredential credential = null;
            using (Stream stream = new MemoryStream(Convert.FromBase64String(config.GetValue<string>("google_api_access_base_64"))))
            {
                var scopes = new[] { AndroidPublisherService.Scope.Androidpublisher };
                // The as cast gives null when the key does not describe a service account.
                credential = GoogleCredential.FromStream(stream).CreateScoped(scopes).UnderlyingCredential as ServiceAccountCredential;
            }

            // Create Google Play Developer service.
            var service = new AndroidPublisherService(new Google.Apis.Services.BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = "WelsaLor",
            });

            var request = service.Purchases.Products.Get(packageName, productId, purchaseToken);
            // Execute runs synchronously, and any HTTP or authorization error goes to the catch
            // below.
            var response = request.Execute();
            if (response != null && response.PurchaseState != null)
            {
                return new OperationResult<int>() { Data = (int)response.PurchaseState, IsError = false };
            }
            // A response without PurchaseState counts as an error with Data -1 and no Message.
            return new OperationResult<int>() { Data = -1, IsError = true };
        }
        catch (Exception e)
        {
            logger.LogError($"GetProductPurchase_TryAgain {e}");
            return new OperationResult<int>() { Data = -1, Message = e.Message, IsError = true };
        }
    }

    /// <summary>
    /// Shape of the nested Android receipt JSON; only TransactionID and Payload are read.
    /// </summary>
    public class AndroidReceipt
    {
        public string Store { get; set; }
        public string TransactionID { get; set; }
        public string Payload { get; set; }
    }

    public class AndroidPayload
    {
        public string json { get; set; }
        public string signature { get; set; }
    }

    /// <summary>
    /// Only packageName, productId and purchaseToken are passed on to Google; orderId and quantity
    /// are parsed but unused.
    /// </summary>
    public class AndroidJson
    {
        public string packageName { get; set; }
        public string productId { get; set; }
        public string orderId { get; set; }
        public string quantity { get; set; }
        public string purchaseToken { get; set; }
    }

    private async Task<OperationResult<IAPTransaction>> ValidateIOSReceipt(ReceiptData receiptData)
    {
        IOSReceipt rec;
        try
        {
            // Unlike the Android path, Payload is not unpacked further; it is forwarded to Apple
            // unchanged.
            rec = JsonConvert.DeserializeObject<IOSReceipt>(receiptData.receipt);
            if(this.gameContext.IAPTransactions.Where(x => x.ExternalTransactionId == rec.TransactionID).FirstOrDefault() != null)
            {
                return new OperationResult<IAPTransaction>() 
                { 
                    IsError = true, 
                    Message = "The receipt with this external Id is already validated", 
                    Data = new IAPTransaction() 
                    { 
                        ExternalTransactionId = rec.TransactionID, 
                        PlatformType = EnumPlatform.IOs, 
                        Status = -4
                    } 
                };
            }
        }
        catch
        {
            return new OperationResult<IAPTransaction>() 
            { 
                IsError = true, 
                Message = $"Cannot parse to receiptData.receipt to IOSReceipt - {receiptData.receipt}", 
                Data = new IAPTransaction() 
                { 
                    PlatformType = EnumPlatform.IOs, 
                    Status = -2
                } 
            };
        }

        // The payload is placed verbatim between quotes: a payload of abc gives
        // {"receipt-data":"abc"}.
        string toSend = $"{{\"receipt-data\":\"{rec.Payload}\"}}";
        var res = SendIOSReceiptToApple(toSend, receiptData.productID, true);
        // A 21007 from production triggers exactly one retry against the sandbox endpoint, using
        // the same body and product.
        if (res == 21007)
        {
            res = SendIOSReceiptToApple(toSend, receiptData.productID, false);
        }
        // Only 0 counts as success. Any other Apple status, or -1 when the product was not found,
        // sets IsError, and the value is kept as Status.
        return new OperationResult<IAPTransaction>() { IsError = res != 0, Data = new IAPTransaction() { ExternalTransactionId = rec.TransactionID, PlatformType = EnumPlatform.IOs, Status = res } };
    }

    /// <summary>
    /// Returns Apple's status only when the response lists productID under receipt.in_app. It
    /// returns 21007 without that check so the caller can retry on sandbox, and -1 in every other
    /// case. Network and JSON errors are not caught here.
    /// </summary>
    private int SendIOSReceiptToApple(string toSend, string productID, bool isProduction)
    {
        HttpWebRequest request;
        if (isProduction)
        {
            // Both endpoints can be overridden in configuration, with Apple's public URLs as
            // defaults.
            request = (HttpWebRequest)WebRequest.Create(config.GetValue("AppleVerifyReceipt:ProductionUrl", "https://buy.itunes.apple.com/verifyReceipt"));
        }
        else
        {
            request = (HttpWebRequest)WebRequest.Create(config.GetValue("AppleVerifyReceipt:SandboxUrl", "https://sandbox.itunes.apple.com/verifyReceipt"));
        }
        string requestString = toSend;
        var data = Encoding.ASCII.GetBytes(requestString);
        request.Method = "POST";
        request.ContentType = "application/json";
        // ContentLength comes from the encoded byte count, which matches the string length here
        // because ASCII uses one byte per character.
        request.ContentLength = data.Length;
        using (var stream = request.GetRequestStream())
        {
            stream.Write(data, 0, data.Length);
        }
        var response = (HttpWebResponse)request.GetResponse();
        var streamReader = new StreamReader(response.GetResponseStream());
        string responseString = streamReader.ReadToEnd();
        JObject obj = JObject.Parse(responseString);
        // A missing status, or one that is not an integer, falls through to -1.
        if (obj.ContainsKey("status"))
        {
            var status = obj.GetValue("status");
            if (status.Type == JTokenType.Integer)
            {
                var value = (int)status; // https://developer.apple.com/documentation/appstorereceipts/status
                if (value == 21007)
                {
                    return value;
                }
                if (obj.ContainsKey("receipt"))
                {
                    var receipt = (JObject)obj.GetValue("receipt");
                    if (receipt.ContainsKey("in_app"))
                    {
                        JArray arr = (JArray)receipt["in_app"];
                        if(arr != null)
                        {
                            foreach(JObject app in arr)
                            {
                                // The match is ordinal and case-sensitive. A null or empty
                                // productID never matches, so such a request always yields -1.
                                // With productID coins_100 and an in_app entry whose product_id is
                                // coins_100, Apple's status, e.g. 0, is returned.
                                if(!string.IsNullOrEmpty(productID) && app.ContainsKey("product_id") && string.Equals(app.Value<string>("product_id"), productID, StringComparison.Ordinal))
                                {
                                    return value;
                                }
                            }
                        }
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Same shape as AndroidReceipt; Payload here is the value sent as receipt-data.
    /// </summary>
    public class IOSReceipt
    {
        public string Store { get; set; }
        public string TransactionID { get; set; }
        public string Payload { get; set; }
    }
}
