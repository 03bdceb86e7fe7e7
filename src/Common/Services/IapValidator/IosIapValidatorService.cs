/*
 * Validates iOS purchase receipts. IsValid runs the same two duplicate checks as the Android
 * validator, first by receipt hash and then by transaction id. It then fetches the transaction
 * through AppStoreServiceApiProvider and reads the returned signedTransactionInfo as a JWT.
 * VerifyChain checks the certificate chain carried in the token header against a root certificate
 * file. VerifyPayload then compares environment, transaction reason, bundle id and product id with
 * configuration and the client's receipt. Both verifiers log and return false instead of throwing,
 * so IsValid maps them to ValidationError; only exceptions escaping IsValid itself give
 * InternalException.
 */
using Common.Data.Entities;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using static IAPValidator;
using Common.Dto.AppStore;

namespace Common.Services.IapValidator
{
    public class IosIapValidatorService : IIapValidatorService
    {
        private IConfiguration config { get; set; }
        private ILogger<IosIapValidatorService> logger { get; set; }
        private IServiceScopeFactory serviceScope { get; set; }
        /// <summary>
        /// Supplies the transaction lookup that IsValid turns into a signed token.
        /// </summary>
        private AppStoreServiceApiProvider appStoreServiceApiProvider { get; set; }

        public IosIapValidatorService(IConfiguration config, ILogger<IosIapValidatorService> logger, IServiceScopeFactory serviceScope, AppStoreServiceApiProvider appStoreServiceApiProvider)
        {
            this.logger = logger;
            this.config = config;
            this.serviceScope = serviceScope;
            this.appStoreServiceApiProvider = appStoreServiceApiProvider;

        }

        public string GetIapExternalTransactionId(string receipt)
        {
            try
            {
                // Unwraps the same two JSON layers as IsValid to reach the transaction id.
                // Malformed input is logged and gives null.
                var parsedReceipt = JsonConvert.DeserializeObject<ReceiptData>(receipt);
                var iosReceipt = JsonConvert.DeserializeObject<IOSReceipt>(parsedReceipt.receipt);
                return iosReceipt.TransactionID;
            }
            catch (Exception e)
            {
                logger.LogError($"[GetIapExternalTransaction] failed to get external Tx Id\nError - {e} Receipt - {receipt}");
                return null;
            }
        }

        /// <summary>
        /// Each check throws on mismatch, and the catch logs the token and returns false, so the
        /// first failing check ends validation. A claim missing from the payload also throws and
        /// gives false.
        /// </summary>
        private bool VerifyPayload(JwtSecurityToken jwtToken, string productId)
        {
            try
            {
                // The token's environment claim must equal the configured value exactly, so a
                // token from any other environment is rejected.
                string iosEnv = config.GetValue<string>("AppStoreServiceApi:Environment");
                if (jwtToken.Payload["environment"].ToString() != iosEnv)
                {
                    throw new Exception("Env is not " + iosEnv);
                }

                // Only a purchase reason passes; any other transactionReason value fails.
                string iosTransactionReason = "PURCHASE";
                if (jwtToken.Payload["transactionReason"].ToString() != iosTransactionReason)
                {
                    throw new Exception("TransactionReason is not " + iosTransactionReason);
                }

                string bundleId = jwtToken.Payload["bundleId"].ToString();
                // The signed bundle id must equal the configured Token:BID value.
                string iapKeyBid = config.GetValue<string>("AppStoreServiceApi:Token:BID");
                if (iapKeyBid != bundleId)
                {
                    throw new Exception("Bundle is not " + iapKeyBid);
                }


                // The productId argument comes from the client's outer receipt, so the product the
                // client claims must equal the product in the signed token.
                string receiptProdId = jwtToken.Payload["productId"].ToString();
                if (productId != receiptProdId)
                {
                    throw new Exception($"Product Ids do not match " + productId + " - " + receiptProdId);
                }

                return true;

            }
            catch (Exception e)
            {
                logger.LogError($"[VerifyPayload] {e}\nToken - {jwtToken}");
                return false;
            }
        }

        /// <summary>
        /// The x5c header carries the signing chain as base64 certificates, starting with the leaf
        /// at index 0.
        /// </summary>
        private bool VerifyChain(JwtSecurityToken jwtToken)
        {
            try
            {
                var x5cClaim = jwtToken.Header["x5c"] as List<object>;
                if (x5cClaim?.Count == 0)
                {
                    throw new Exception("No x5c claim found in the JWT");
                }

                // Convert the x5c claim values back to strings
                List<string> x5c = x5cClaim.Select(x => x.ToString()).ToList();

                // Convert the Base64 strings to X509Certificate2 objects
                X509Certificate2Collection certs = new X509Certificate2Collection();
                foreach (string base64Cert in x5c)
                {
                    // Each entry is decoded as standard base64 into certificate bytes; bad input
                    // throws and gives false.
                    X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(base64Cert));
                    certs.Add(cert);
                }

                // The file path is resolved against the process working directory.
                // X509Certificate2.Equals compares issuer and serial number, so the last
                // certificate in the token must be that root.
                var rootCa = new X509Certificate2("AppleRootCA-G3.cer");
                if (!certs.Last().Equals(rootCa))
                {
                    throw new Exception("Chain root cert is invalid");
                }

                // Adding every token certificate to ExtraStore lets the builder use the
                // intermediates and root even when they are not in the machine store.
                X509Chain chain = new X509Chain();
                foreach (var cert in certs)
                {
                    chain.ChainPolicy.ExtraStore.Add(cert);
                }

                // Checks revocation for every element. With the default online revocation mode,
                // this can need network access.
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                // Building starts from the leaf. On failure, each chain status is logged before
                // throwing.
                bool valid = chain.Build(certs[0]);
                if (!valid)
                {
                    // Validation Failed
                    foreach (X509ChainStatus stat in chain.ChainStatus)
                    {
                        logger.LogError($"[VerifyChain] Status: {stat.Status}, {stat.StatusInformation}");
                    }

                    throw new Exception("Chain is invalid");
                }

                // The built chain must use exactly as many certificates as the token supplied. For
                // example, three x5c entries must yield three chain elements.
                if (chain.ChainElements.Count != chain.ChainPolicy.ExtraStore.Count)
                {
                    throw new Exception("chain.ChainElements.Count != chain.ChainPolicy.ExtraStore.Count");
                }

                // A position-by-position thumbprint match means the built chain follows the same
                // leaf, intermediate, root order the token declared.
                for (int i = 0; i < chain.ChainElements.Count; i++)
                {
                    if (chain.ChainElements[i].Certificate.Thumbprint != chain.ChainPolicy.ExtraStore[i].Thumbprint)
                    {
                        throw new Exception("Thumbprint of the CAs doesn't match up");
                    }
                }

                // Validation Passed
                return true;
            }
            catch (Exception e)
            {
                logger.LogError($"[VerifyChain] {e.Message}\nJwtToken - {jwtToken}");
                return false;
            }
        }

        public async Task<EnumReceiptValidationStatus> IsValid(string receipt)
        {
            try
            {
                using (var scope = serviceScope.CreateScope())
                {
                    GameContext gameContext = scope.ServiceProvider.GetService<GameContext>();

                    // Same hash-based duplicate check as the Android validator, over the raw
                    // receipt text.
                    string hash = WelsaLor.Services.StoreService.GetReceiptHash(receipt);
                    if ((await gameContext.Operations.Where(x => x.Type == EnumOperationType.ReceiptPayment).Where(x => x.Item == hash).FirstOrDefaultAsync()) != null)
                    {
                        logger.LogError($"[IsValid] This receipt is already validated\nReceipt = {receipt}");
                        return EnumReceiptValidationStatus.DuplicatedReceipt;
                    }

                    var parsedReceipt = JsonConvert.DeserializeObject<ReceiptData>(receipt);
                    var iosReceipt = JsonConvert.DeserializeObject<IOSReceipt>(parsedReceipt.receipt);

                    // Rejects a transaction id that is already stored, even when the wrapper text
                    // and so the hash differ.
                    if (gameContext.IAPTransactions.Where(x => x.ExternalTransactionId == iosReceipt.TransactionID).FirstOrDefault() != null)
                    {
                        logger.LogError($"[IsValid] The receipt with this external Id is already validated\nReceipt = {JsonConvert.SerializeObject(iosReceipt)}");
                        return EnumReceiptValidationStatus.DuplicatedExternalTransactionId;
                    }

                    // A null result means the lookup failed and is reported as ValidationError.
                    var getTransaction = await appStoreServiceApiProvider.GetTransactionInfo(iosReceipt.TransactionID);

                    if (getTransaction == null)
                    {
                        return EnumReceiptValidationStatus.ValidationError;
                    }

                    var handler = new JwtSecurityTokenHandler();
                    // Parse the JWT token
                    var jwtToken = handler.ReadToken(getTransaction.signedTransactionInfo) as JwtSecurityToken;

                    // Null when ReadToken returns a token of another type; a malformed string
                    // throws instead and ends in InternalException.
                    if (jwtToken == null)
                    {
                        logger.LogError($"[IsValid] Invalid JWT token format\nTransactionInfo-" + JsonConvert.SerializeObject(getTransaction) + " Receipt = " + JsonConvert.SerializeObject(iosReceipt));
                        return EnumReceiptValidationStatus.ParsingError;
                    }

                    // The chain is checked before any payload claim is trusted.
                    if (!VerifyChain(jwtToken))
                    {
                        return EnumReceiptValidationStatus.ValidationError;
                    }

                    if (!VerifyPayload(jwtToken, parsedReceipt.productID))
                    {
                        return EnumReceiptValidationStatus.ValidationError;
                    }


                    logger.LogInformation($"[IsValid] Verified - {jwtToken} TX - {iosReceipt.TransactionID}");
                    return EnumReceiptValidationStatus.Successful;
                }
            }
            catch (Exception e)
            {
                logger.LogError($"[IsValid] {e}\nReceipt - {receipt}");
                return EnumReceiptValidationStatus.InternalException;
            }
        }
    }

}
