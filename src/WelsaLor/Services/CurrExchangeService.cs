/*
 * Converts amounts to crowns using the dollar-to-crown rate from the game constants, and supplies
 * a CRT-to-USD price fetched over HTTP from a token price API. The price is kept in the memory
 * cache for ten seconds, so calls within that window make no request. When the request fails or
 * throws, the last successfully parsed price is returned instead.
 */
using Common.Abstraction.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace WelsaLor.Services
{
    public class CurrExchangeService
    {
        internal class TokenInfo
        {
            public decimal price { get; set; }
            public string name { get; set; }
            public string ticker { get; set; }
        }

        /// <summary>
        /// Last price parsed from a successful response and the fallback on any failure, so callers
        /// get zero until the first success and a possibly stale price afterwards.
        /// </summary>
        private decimal prevValue;
        const int cache_seconds = 10;
        private readonly IConfiguration config;
        private readonly ILogger<CurrExchangeService> logger;
        private readonly IGameDataService gameDataService;
        private readonly IMemoryCache cache;

        public CurrExchangeService(IConfiguration config, ILogger<CurrExchangeService> logger, IGameDataService gameDataService,
            IMemoryCache cache)
        {
            this.config = config;
            this.logger = logger;
            this.gameDataService = gameDataService;
            this.cache = cache;
        }

        public async Task<decimal> ToCrowns(string currency, decimal value)
        {
            var rate = await GetUsdToCrownsRate();
            // For example, a rate of 2 and a value of 5 give 10.
            return value * rate;
        }

        public async Task<decimal> GetUsdToCrownsRate()
        {
            var constants = await gameDataService.GetConstants();
            return constants["dollar_crown_exchange_rate"];
        }

        public async Task<decimal> GetCrtToUsd()
        {
            var cacheKey = $"CurrExchangeService_CRT_USD";
            var val = await cache.GetOrCreateAsync(cacheKey, async cacheEntry =>
            {
                // Absolute expiry means the entry is refetched ten seconds after creation, however
                // often it is read meanwhile.
                cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(cache_seconds);
                return await getCrtToUsdFromElrondApi();
            });
            return val;
        }

        private async Task<decimal> getCrtToUsdFromElrondApi()
        {

            try
            {
                using var cli = new HttpClient();
                // The price API's token address comes from CROWN_PRICE_API (default: the public one).
                var resp = await cli.GetAsync(config.GetValue("CROWN_PRICE_API", "https://partners-api.multiversx.com/tokens/") + config.GetValue<string>("CROWN_TOKEN"));
                var respStr = await resp.Content.ReadAsStringAsync();
                if (!resp.IsSuccessStatusCode)
                {
                    logger.LogError("getCrtToUsdFromElrondApi failed\n error: " + respStr);
                    return prevValue;
                }
                var tokenInfo = JsonConvert.DeserializeObject<TokenInfo>(respStr);
                // A success response with no price field deserializes to zero, which then also
                // becomes the fallback value.
                prevValue = tokenInfo.price;
                return tokenInfo.price;
            }
            catch (Exception e)
            {
                logger.LogError("getCrtToUsdFromElrondApi failed\nError - " + e.ToString());
                return prevValue;
            }
        }
    }
}
