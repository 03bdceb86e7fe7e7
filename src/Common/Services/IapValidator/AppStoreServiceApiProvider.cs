/*
 * Fetches one App Store transaction. GetTransactionInfo builds the URL from configuration, asks
 * CreateToken for a newly signed bearer token, sends the request through one shared HttpClient and
 * deserializes the JSON body. Configuration values are read on each call rather than kept in
 * fields.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Common.Dto.AppStore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Common.Services.IapValidator
{
    /// <summary>
    /// App Store Server API client: gets the signed information of one transaction, authorized by
    /// an ES256 token signed with the App Store Connect API key (AppStoreServiceApi:Token:*).
    /// Every failure, a missing key included, answers null.
    /// </summary>
    public class AppStoreServiceApiProvider
    {
        /// <summary>
        /// Static, so all instances and requests reuse one client and its connections. The
        /// 30-second timeout applies to each send, and a timeout surfaces as an exception that the
        /// catch turns into null.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly IConfiguration config;
        private readonly ILogger<AppStoreServiceApiProvider> logger;

        public AppStoreServiceApiProvider(IConfiguration config, ILogger<AppStoreServiceApiProvider> logger)
        {
            this.config = config;
            this.logger = logger;
        }

        public async Task<TransactionInfoResponse> GetTransactionInfo(string transactionId)
        {
            try
            {
                // Escaping keeps characters such as '/' or '?' inside the path segment. A null id
                // makes EscapeDataString throw, and a missing BaseUrl leaves a relative URL that
                // the send rejects; the catch turns both into null.
                var url = $"{config.GetValue<string>("AppStoreServiceApi:BaseUrl")}/inApps/v1/transactions/{Uri.EscapeDataString(transactionId)}";
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                // A token is signed for every request, so no expiry has to be tracked between
                // calls.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", CreateToken());
                using var response = await httpClient.SendAsync(request);
                // The body is read before the status check so that an error reply's text can be
                // logged.
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogError($"[GetTransactionInfo] {(int)response.StatusCode} for transaction {transactionId}: {body}");
                    return null;
                }

                return JsonConvert.DeserializeObject<TransactionInfoResponse>(body);
            }
            catch (Exception e)
            {
                logger.LogError($"[GetTransactionInfo] transaction {transactionId}: {e}");
                return null;
            }
        }

        private string CreateToken()
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportFromPem(config.GetValue<string>("AppStoreServiceApi:Token:PrivateKey"));
            // Signature providers are not cached: a cached one would keep this call's ECDsa, which is
            // disposed when the call ends, and fail the next token.
            var key = new ECDsaSecurityKey(ecdsa)
            {
                KeyId = config.GetValue<string>("AppStoreServiceApi:Token:KeyId"),
                CryptoProviderFactory = new CryptoProviderFactory { CacheSignatureProviders = false }
            };
            // iat and exp are Unix seconds, and exp is 1,200 seconds after iat: for example, iat
            // 1,000,000 gives exp 1,001,200.
            var issuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // aud is the fixed audience value of the App Store Server API; iss and bid come from
            // configuration.
            var payload = new JwtPayload
            {
                { "iss", config.GetValue<string>("AppStoreServiceApi:Token:IssuerId") },
                { "iat", issuedAt },
                { "exp", issuedAt + 20 * 60 },
                { "aud", "appstoreconnect-v1" },
                { "bid", config.GetValue<string>("AppStoreServiceApi:Token:BID") }
            };
            // The header takes the ES256 algorithm and the kid from the key's KeyId.
            var header = new JwtHeader(new SigningCredentials(key, SecurityAlgorithms.EcdsaSha256));
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(header, payload));
        }
    }
}
