/*
 * Validates in-app purchase receipts and records each check as an IAPTransaction, holds
 * short-lived reservations on limited shop items in Redis, reports confirmed purchases to Singular
 * and totals a player's crowns. ManageStoreServicePrice is the main purchase path: with no receipt
 * it charges a price pool; with a receipt it picks the platform validator, saves the transaction,
 * rejects anything not Successful, then sends the revenue event and adds a mission score.
 * AddItemToReservation and CancelItemReservation share one sorted set per shop item, keyed
 * "Reserve_" plus the item id, whose members are account ids scored by Unix seconds. Purchase
 * limits and supply are checked against PlayerPurchases rows in the shared GameContext.
 */
using AutoMapper;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto;
using Common.Dto.GameData;
using Common.Dto.Singular;
using Common.Dto.Store;
using Common.Services;
using Common.Services.IapValidator;
using Common.Services.Singular;
using Flurl;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RedLockNet.SERedis;
using StackExchange.Redis;
using VerkoSdk;
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.Item;
using VerkoSdk.ApiModels.Shop;
using VerkoSdk.CharacterModels;
using VerkoSdk.CharacterModels.Nfts;
using VerkoSdk.ItemModels;
using static IAPValidator;

namespace WelsaLor.Services
{
    public partial class StoreService
    {
        /// <summary>
        /// Used to resolve every registered IIapValidatorService at call time, so
        /// ManageStoreServicePrice can pick one by platform.
        /// </summary>
        private readonly IServiceProvider serviceProvider;
        private readonly IHostEnvironment hostEnvironment;
        private readonly IConfiguration configuration;
        private readonly SingularApiService singularApiService;
        private readonly CurrExchangeService currEx;
        private readonly IGameDataService gameDataService;
        private readonly GameInventoryService gameInventoryService;
        private readonly CharacterService characterService;
        private readonly IAPValidator iapValidator;
        private readonly VerkoClient verkoClient;
        private readonly MissionService missionService;
        private readonly RedLockFactory redLockFactory;

        private readonly ILogger<StoreService> logger;
        private readonly GameContext dbContext;
        /// <summary>
        /// Redis database holding the reservation sorted sets; its index comes from configuration
        /// in the constructor.
        /// </summary>
        private readonly IDatabase RedisDB;

        public StoreService(CurrExchangeService currEx, IGameDataService gameDataService,
            VerkoClient verkoClient, ILogger<StoreService> logger, GameContext dbContext,
            GameInventoryService gameInventoryService, CharacterService characterService,
            IAPValidator iapValidator, SingularApiService singularApiService,
            MissionService missionService, RedLockFactory redLockFactory, IConfiguration configuration,
            IHostEnvironment hostEnvironment, IServiceProvider serviceProvider, IConnectionMultiplexer connectionMultiplexer)
        {
            this.currEx = currEx;
            this.gameDataService = gameDataService;
            this.verkoClient = verkoClient;
            this.logger = logger;
            this.dbContext = dbContext;

            this.gameInventoryService = gameInventoryService;
            this.characterService = characterService;
            this.iapValidator = iapValidator;
            this.singularApiService = singularApiService;
            this.missionService = missionService;
            this.redLockFactory = redLockFactory;
            this.configuration = configuration;
            this.hostEnvironment = hostEnvironment;
            this.serviceProvider = serviceProvider;

            // GetValue<int> yields 0 when the key is absent, so reservations then live in Redis
            // database 0.
            var RedisDbInt = configuration.GetValue<int>("Redis:RedisItemReserveInt");
            RedisDB = connectionMultiplexer.GetDatabase(RedisDbInt);
        }

        /// <summary>
        /// Returns 32 lowercase hex characters; characters outside ASCII are encoded as '?' before
        /// hashing, so they do not change the input bytes distinctly.
        /// </summary>
        public static string GetReceiptHash(string receipt)
        {
            using var md5 = System.Security.Cryptography.MD5.Create();
            var bytes = System.Text.Encoding.ASCII.GetBytes(receipt);
            var hashBytes = md5.ComputeHash(bytes);

            return Convert.ToHexString(hashBytes).ToLower();
        }

        /// <summary>
        /// Returns the validator result with IsError set whenever Data is null or its status is not
        /// Successful, so callers must check IsError rather than the presence of Data.
        /// </summary>
        public async Task<OperationResult<IAPTransaction>> CheckReceipt(PriceDto price, EnumPlatform enumPlatform)
        {
            var validateReceiptResult = await iapValidator.ValidateReceipt(enumPlatform, price.Receipt);

            if (validateReceiptResult.Data == null || (EnumReceiptValidationStatus)validateReceiptResult.Data.Status != EnumReceiptValidationStatus.Successful)
            {
                validateReceiptResult.IsError = true;
            }

            if (validateReceiptResult.IsError)
            {
                logger.LogError($"CheckReceipt receipt bad data, status - {validateReceiptResult.Data?.Status}, receipt data - {price.Receipt}");

                // Keeps any message the validator already set and only fills in a default.
                validateReceiptResult.Message ??= "Invalid receipt";
            }

            // Any returned transaction is persisted, including failed ones, so rejected receipts
            // are also kept on record.
            if (validateReceiptResult.Data != null)
            {
                // Overwrites the validator's values with the receipt, currency and amount the
                // client sent.
                validateReceiptResult.Data.Receipt = price.Receipt;
                validateReceiptResult.Data.Currency = price.ReceiptCurrency;
                validateReceiptResult.Data.CurrencyAmount = price.ReceiptSpentAmount;

                dbContext.IAPTransactions.Add(validateReceiptResult.Data);
                dbContext.SaveChanges();
            }

            return validateReceiptResult;
        }

        /// <summary>
        /// Sends nothing outside production or for platforms other than iOS and Android, and
        /// swallows every exception so a reporting failure never fails the purchase.
        /// </summary>
        private async Task SendIapEventToSingular(PriceDto price, EnumPlatform enumPlatform, string userIp)
        {
            try
            {
                if (!hostEnvironment.IsProduction())
                {
                    logger.LogWarning(
                        "Cannot send iap event info to singular\n" +
                        $"Env - {hostEnvironment.EnvironmentName}");
                    return;
                }

                if (enumPlatform == EnumPlatform.IOs)
                {
                    await SendIosRevenueEvent(price, userIp);
                    return;
                }

                if (enumPlatform == EnumPlatform.Android)
                {
                    await SendAndroidRevenueEvent(price, userIp);
                }
            }
            catch (Exception e)
            {
                logger.LogError($"[SendIapEventToSingular] {e}");
            }
        }

        /// <summary>
        /// Returns an ErrorCode when the item is unknown, the account hit its purchase limit or
        /// supply is exhausted; otherwise the expiry five hours ahead. An account already holding a
        /// live reservation is only refreshed and skips the supply check.
        /// </summary>
        public async Task<AddItemToReservation> AddItemToReservation(string accountId, string shopItemId)
        {
            var ShopItemsDataConfig = await gameDataService.GetShopDatas();

            var storeItem = ShopItemsDataConfig
                .Where(x => x.StoreItemID == shopItemId)
                .FirstOrDefault();

            if (storeItem == null) { return new AddItemToReservation { ErrorCode = "SR_ItemNotFound" }; }

            //Check if current account purchased this character item before
            if (storeItem.PurchaseLimit > 0)
            {
                // Falls back to today's UTC date when the item has no start date.
                var itemPurchasedStartDate = storeItem.StartDate ?? DateTime.UtcNow.Date;
                var OrderItemStartDate = DateOnly.FromDateTime(itemPurchasedStartDate);

                var alreadyPurchasedCount = await dbContext.PlayerPurchases
                    .Where(x => (!storeItem.IsPurchaseLimitDaily || x.Date >= OrderItemStartDate) &&
                            x.AccountId == accountId &&
                            x.Item == storeItem.StoreItemID)
                    .SumAsync(x => x.PurchasesCount);

                if (alreadyPurchasedCount >= storeItem.PurchaseLimit)
                {
                    return new AddItemToReservation { ErrorCode = "SR_Store_MaxPurchaseCount" };
                }
            }

            DateTime timeNow = DateTime.UtcNow;

            // Reads members scored within the last 300 minutes: at 12:00 UTC the window starts at
            // 07:00. Older entries are left in the set but ignored here and in the supply count.
            RedisValue[] sortedReservedUsers = await RedisDB.SortedSetRangeByScoreAsync($"Reserve_" + shopItemId, new DateTimeOffset(timeNow.AddMinutes(-300)).ToUnixTimeSeconds(), double.PositiveInfinity);

            var sortedReservedAccountIds = sortedReservedUsers.Select(r => (string)r);

            // Renewing moves the account's score to now, which extends its window by another five
            // hours.
            if (sortedReservedAccountIds.Contains(accountId))
            {
                await RedisDB.SortedSetUpdateAsync($"Reserve_" + shopItemId, accountId, new DateTimeOffset(timeNow).ToUnixTimeSeconds());

                return new AddItemToReservation
                {
                    ReserveExpirationTime = timeNow.AddMinutes(300),
                };
            }

            //Check if reserved by other users
            if (storeItem.TotalSupply > 0)
            {
                // Counts sales by all accounts, unlike the per-account count above.
                var soldAmount = await dbContext.PlayerPurchases
                .Where(x => x.Item == storeItem.StoreItemID)
                .SumAsync(x => x.PurchasesCount);

                // Each live reservation holds one unit. Example: supply 10, 7 sold and 3 reserved
                // gives 10 >= 10, so the request is refused.
                if (sortedReservedUsers.Length + soldAmount >= storeItem.TotalSupply)
                {
                    return new AddItemToReservation { ErrorCode = "SR_Store_MaxPurchaseCount" };
                }
            }

            // The score is the current time in seconds, which matches the five-hour window read
            // above and the expiry returned below.
            await RedisDB.SortedSetAddAsync($"Reserve_" + shopItemId, accountId, new DateTimeOffset(timeNow).ToUnixTimeSeconds());

            return new AddItemToReservation
            {
                ReserveExpirationTime = timeNow.AddMinutes(300),
            };
        }

        public async Task<CancelItemReservation> CancelItemReservation(string accountId, string shopItemId)
        {
            // False when the account held no entry for this item, so cancelling twice is harmless.
            var itemRemovedCount = await RedisDB.SortedSetRemoveAsync($"Reserve_" + shopItemId, accountId);

            return new CancelItemReservation
            {
                RemovedFromReservation = itemRemovedCount
            };
        }

        /// <summary>
        /// Returns an empty BaseResponse on success and otherwise an ErrorCode; any exception
        /// becomes "SR_DataOrServiceError". It changes the passed dto in place by adding a price
        /// pool, or by attaching the receipt transaction and a mission score.
        /// </summary>
        public async Task<BaseResponse> ManageStoreServicePrice(StoreServiceDto storeServiceDto, PriceDto price, string pricePool, EnumPlatform enumPlatform, string userIp)
        {
            try
            {
                if (string.IsNullOrEmpty(price.Receipt))
                {
                    if (string.IsNullOrEmpty(pricePool))
                    {
                        return new BaseResponse { ErrorCode = "SR_GameDataMissingError" };
                    }

                    // Without a receipt the price is one unit of the named pool; a missing pool
                    // name is refused first.
                    storeServiceDto.PricePools.Add(new StoreServiceDto.PricePool(pricePool, 1));
                }
                else
                {
                    // Validators are matched by their exact runtime type, so a subclass of either
                    // validator would not be chosen.
                    var iapValidatorServices = serviceProvider.GetServices<IIapValidatorService>();

                    IIapValidatorService? iapValidatorService = enumPlatform switch
                    {
                        EnumPlatform.IOs => iapValidatorServices.FirstOrDefault(x => x.GetType() == typeof(IosIapValidatorService)),
                        EnumPlatform.Android => iapValidatorServices.FirstOrDefault(x => x.GetType() == typeof(AndroidIapValidatorService)),
                        _ => null
                    };

                    var iapTx = new IAPTransaction
                    {
                        Receipt = price.Receipt,
                        Currency = price.ReceiptCurrency,
                        CurrencyAmount = price.ReceiptSpentAmount,
                        PlatformType = enumPlatform
                    };

                    // An unsupported platform is still recorded, with status UnknownPlatform, and
                    // then refused by the status check below.
                    if (iapValidatorService == null)
                    {
                        logger.LogError($"[ManageStoreServicePrice] Unknown platform: {enumPlatform}");
                        iapTx.Status = (int)EnumReceiptValidationStatus.UnknownPlatform;
                    }
                    else
                    {
                        // The external transaction id is read from the receipt before validity is
                        // known, so rejected rows carry it as well.
                        var iapExternalTxId = iapValidatorService.GetIapExternalTransactionId(price.Receipt);
                        var iapValidationStatus = await iapValidatorService.IsValid(price.Receipt);

                        iapTx.ExternalTransactionId = iapExternalTxId;
                        iapTx.Status = (int)iapValidationStatus;
                    }

                    // Saving comes before the status check so every attempt, valid or not, ends up
                    // in IAPTransactions.
                    await dbContext.IAPTransactions.AddAsync(iapTx);
                    await dbContext.SaveChangesAsync();

                    if ((EnumReceiptValidationStatus)iapTx.Status != EnumReceiptValidationStatus.Successful)
                    {
                        logger.LogError($"[ManageStoreServicePrice] receipt receipt invalid, status - {iapTx.Status}, userId - {storeServiceDto.AccountId}" +
                            $"\nreceipt data - {price.Receipt}" +
                            $"\nstoreTrans - {JsonConvert.SerializeObject(storeServiceDto)}");
                        return new BaseResponse { ErrorCode = "SR_Store_ReceiptInvalid" };
                    }

                    // Runs only after a Successful, saved transaction; its own errors are logged
                    // and do not affect the response.
                    await SendIapEventToSingular(price, enumPlatform, userIp);

                    storeServiceDto.Receipt = iapTx;

                    // Existing mission parameters are kept and the IAP purchase score is added to
                    // them.
                    storeServiceDto.MissionParameters ??= new MissionParameters();

                    storeServiceDto.MissionParameters.AddScore("meta_shop_purchase_iap", 1);
                }

                return new BaseResponse();
            }
            catch (Exception e)
            {
                logger.LogError($"[ManageStoreServicePrice] {e}, userId - {storeServiceDto.AccountId}" +
                            $"\nreceipt data - {price.Receipt}" +
                            $"\nstoreTrans - {JsonConvert.SerializeObject(storeServiceDto)}");

                return new BaseResponse { ErrorCode = "SR_DataOrServiceError" };
            }
        }


        /// <summary>
        /// Keeps the text before the first "/" and after the last "OS". Example: "Android OS 13 /
        /// API-33" gives "Android OS 13 ", then " 13 ", then "13". Input without "OS" returns the
        /// whole first segment trimmed.
        /// </summary>
        public string ParseAndroidOsVersion(string originalOsVersion)
        {
            return originalOsVersion.Split("/").First().Split("OS").Last().Trim();
        }

        /// <summary>
        /// The receipt is unwrapped in three JSON layers: the outer blob, its receipt string as an
        /// AndroidReceipt, and that receipt's Payload, which supplies the purchase json and
        /// signature. Any parse or send failure is logged and not rethrown.
        /// </summary>
        public async Task SendAndroidRevenueEvent(PriceDto price, string userIp)
        {
            try
            {
                var blobClientReceipt = JsonConvert.DeserializeObject<ReceiptData>(price.Receipt);
                var receiptDetailsAndroid = JsonConvert.DeserializeObject<IAPValidator.AndroidReceipt>(blobClientReceipt.receipt);
                var payload = JsonConvert.DeserializeObject<IAPValidator.AndroidPayload>(receiptDetailsAndroid.Payload);

                var eventParams = new EventNotificationParameters
                {
                    n = "__iap__",
                    a = configuration.GetValue<string>("Singular:Keys:Sdk"),
                    p = "Android",
                    i = configuration.GetValue<string>("PackageNames:Android"),
                    ip = userIp,
                    aifa = price.AdvertisingID,
                    andi = price.ANDI,
                    ve = ParseAndroidOsVersion(price.OsVersion)
                };
                // The timestamp is the server's current time in milliseconds at sending, not the
                // purchase time.
                var optParams = new OptionalEventParameters
                {
                    umilisec = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
                var revenueParams = new RevenueEventParameters
                {
                    is_revenue_event = true,
                    amt = price.ReceiptSpentAmount,
                    cur = price.ReceiptCurrency,
                    purchase_receipt = payload!.json,
                    receipt_signature = payload!.signature,
                    purchase_product_id = blobClientReceipt.productID,
                    purchase_transaction_id = receiptDetailsAndroid.TransactionID,
                };

                await singularApiService.RequestRevenueEvent(eventParams, optParams, revenueParams, EnumPlatform.Android);
            }
            catch (Exception e)
            {
                logger.LogError($"[SendAndroidRevenueEvent] {e}");
            }
        }

        /// <summary>
        /// Unwraps two JSON layers, passes the iOS receipt Payload as the purchase receipt and
        /// always reports ATT status as Undetermined. Failures are logged and not rethrown.
        /// </summary>
        public async Task SendIosRevenueEvent(PriceDto price, string userIp)
        {
            try {
                var blobClientReceipt = JsonConvert.DeserializeObject<ReceiptData>(price.Receipt);
                var receiptDetailsIos = JsonConvert.DeserializeObject<IOSReceipt>(blobClientReceipt!.receipt);

                var eventParams = new EventNotificationParameters
                {
                    n = "__iap__",
                    a = configuration.GetValue<string>("Singular:Keys:Sdk"),
                    p = "iOS",
                    i = configuration.GetValue<string>("PackageNames:Ios"),
                    ip = userIp,
                    idfa = price.AdvertisingID,
                    idfv = price.IDFV,
                    ve = price.OsVersion,
                    att_authorization_status = AttAuthorizationStatusEnum.Undetermined
                };
                var optParams = new OptionalEventParameters
                {
                    umilisec = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
                var revenueParams = new RevenueEventParameters
                {
                    is_revenue_event = true,
                    amt = price.ReceiptSpentAmount,
                    cur = price.ReceiptCurrency,
                    purchase_receipt = receiptDetailsIos!.Payload,
                    purchase_product_id = blobClientReceipt.productID,
                    purchase_transaction_id = receiptDetailsIos.TransactionID,
                };

                await singularApiService.RequestRevenueEvent(eventParams, optParams, revenueParams, EnumPlatform.IOs);
            }
            catch (Exception e)
            {
                logger.LogError($"[SendIosRevenueEvent] {e}");
            }
        }

        /// <summary>
        /// Adds crowns currently in inventory to crowns the account paid out through ItemPayment
        /// rows. Example: 40 held and 60 paid gives 100; a missing inventory entry counts as 0.
        /// </summary>
        public async ValueTask<decimal> GetGuestEarnedCrowns(string accountId)
        {
            var invCrowns = await gameInventoryService.GetUserItem(accountId, "Crown");

            var paidCrowns = await dbContext.PlayerPurchases
                .Where(x => x.AccountId == accountId &&
                        x.OperationType == EnumOperationType.ItemPayment &&
                        x.Item == "Crown")
                .SumAsync(x => x.PurchasesAmount);

            return (invCrowns?.Data?.Quantity ?? 0) + paidCrowns;
        }

        /// <summary>
        /// Only "Crown" is scaled, by 1/100 with no rounding: 250 gives 2.5. Any other item id
        /// returns the amount unchanged.
        /// </summary>
        private static decimal CrownsToCRTConvert(string itemId, decimal amount)
        {
            if (itemId != "Crown")
            {
                return amount;
            }

            return amount / 100;
        }
    }
}
