/*
 * Reads and writes keyed configuration rows in the GameAssets table, where each row's Data string
 * holds raw text, JSON, or a comma-separated list. Most readers go through IMemoryCache with an
 * absolute expiry of 10 seconds, or WL_TIMEOUT seconds for the email-hash list, and look rows up
 * by lowercased key. Writers query the context directly, create the row when it is absent, and
 * save. Writers do not touch the cache, so cached readers can return the old value until their
 * entry expires. The whitelist getters accept cached=false so that read-modify-write paths start
 * from the stored row.
 */
using WelsaLor.Data;
using WelsaLor.Data.Entities;
using Common.Dto.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VerkoSdk.ApiModels;

namespace WelsaLor.Services;

public class GameSettingService
{

    private readonly ILogger<GameSettingService> logger;
    private readonly GameContext db;
    private readonly IMemoryCache cache;

    // white-list timeout.  
    private const int WL_TIMEOUT = 180;

    public GameSettingService(ILoggerFactory loggerFactory, GameContext db, IMemoryCache cache)
    {
        logger = loggerFactory.CreateLogger<GameSettingService>();
        this.db = db;
        this.cache = cache;

    }

    public async Task<GameAssets?> GetGameSettings(string key)
    {
        // Lowercasing here and again in the query makes lookups case-insensitive, and it keeps one
        // cache entry per key whatever the caller's casing, e.g. "Foo" and "FOO" share
        // GetGameSettings_foo.
        key = key.ToLower();
        // The prefix keeps these whole-row entries apart from the typed values other methods cache
        // under bare keys such as "web_gl_settings".
        return await cache.GetOrCreateAsync<GameAssets?>($"GetGameSettings_{key}", async cacheEntry =>
        {
            cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(10);
            return await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
        });
    }

    public async Task<string?> GetStringValue(string key)
    {
        // Returns null both when no row exists and when the row's Data is null.
        GameAssets? config = await GetGameSettings(key);
        return config?.Data;
    }

    public async Task<WebGlSettings?> GetWebGlSettings()
    {
        string key = "web_gl_settings";
        return await cache.GetOrCreateAsync<WebGlSettings?>(key, async cacheEntry =>
        {
            cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(10);
            var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
            // A missing row or empty Data yields null instead of a deserialization error.
            if (string.IsNullOrEmpty(assets?.Data))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<WebGlSettings>(assets!.Data);
        });
    }

    /// <summary>
    /// Stores the model as JSON in the same row GetWebGlSettings reads; any exception is logged and
    /// reported as false rather than thrown.
    /// </summary>
    public async Task<bool> SetWebGlSettings(WebGlSettings model)
    {
        try
        {
            string key = "web_gl_settings";
            GameAssets? assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
            if (assets == null)
            {
                assets = new GameAssets()
                {
                    Key = key,
                };
                db.GameAssets.Add(assets);
            }
            assets.Data = JsonConvert.SerializeObject(model);
            await db.SaveChangesAsync();


            return true;
        }
        catch (Exception ex)
        {
            logger.LogError($"SetWebGlSettings : {ex.Message}");
            return false;
        }
    }


    public async Task<bool> IsBlockByIpAvailable()
    {
        string key = "is_block_by_ip_available";
        return await cache.GetOrCreateAsync<bool>(key, async cacheEntry =>
        {
            cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(10);
            var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
            // Only the exact lowercase text "true" enables this; "True", "1" or a missing row all
            // give false.
            return assets?.Data == "true";
        });

    }


    public async Task<HashSet<string>?> GetServerIpWhiteList(bool cached = true)
    {
        string key = "server_ip_wl";

        // When cached is false, the block after this if runs and reads the row on every call.
        if (cached)
        {
            return await this.cache.GetOrCreateAsync(key, async cacheEntry =>
            {
                cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(10);
                var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
                if (string.IsNullOrEmpty(assets?.Data))
                {
                    return new HashSet<string>();
                }
                return new HashSet<string>(assets!.Data.Split(','));
            });
        }

        {
            var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
            if (string.IsNullOrEmpty(assets?.Data))
            {
                return new HashSet<string>();
            }
            return new HashSet<string>(assets!.Data.Split(','));
        }


    }

    public async Task<bool> AddToServerIpWhiteList(string serverIP)
    {
        string key = "server_ip_wl";

        // Reads uncached so the check and the rewrite start from the stored list rather than a
        // copy up to 10 seconds old; the getter returns an empty set, not null, when there is no
        // row.
        HashSet<string>? existing = await GetServerIpWhiteList(false);

        // Returns false without saving when the address is already listed.
        if (existing!.Contains(serverIP))
        {
            return false;
        }
        existing.Add(serverIP);
        GameAssets? assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
        if (assets == null)
        {
            assets = new GameAssets()
            {
                Key = key,
            };
            db.GameAssets.Add(assets);
        }
        // The whole list is rewritten, e.g. stored "a,b" plus "c" is saved as three
        // comma-separated entries.
        assets.Data = string.Join(',', existing.ToArray());
        await db.SaveChangesAsync();

        return true;
    }

    public async Task<HashSet<string>?> GetWhiteList(bool cached = true)
    {
        string key = "email_hash_wl_release";
        if (cached)
        {
            return await this.cache.GetOrCreateAsync(key, async cacheEntry =>
            {
                // This list stays cached for WL_TIMEOUT (180) seconds, longer than the 10 seconds
                // used by the other readers.
                cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(WL_TIMEOUT);
                var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
                if (string.IsNullOrEmpty(assets?.Data))
                {
                    return new HashSet<string>();
                }
                return new HashSet<string>(assets!.Data.Split(','));
            });
        }

        {
            var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
            if (string.IsNullOrEmpty(assets?.Data))
            {
                return new HashSet<string>();
            }
            return new HashSet<string>(assets!.Data.Split(','));
        }
    }


    /// <summary>
    /// Replaces the stored email-hash list with the given set instead of merging; an empty set
    /// saves an empty string, which GetWhiteList reads back as an empty set.
    /// </summary>
    public async Task SetWhiteList(HashSet<string> existing)
    {
        string key = "email_hash_wl_release";



        GameAssets? assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
        if (assets == null)
        {
            assets = new GameAssets()
            {
                Key = key
            };
            db.GameAssets.Add(assets);
        }

        assets.Data = string.Join(',', existing.ToArray());
        await db.SaveChangesAsync();
    }

    public async Task<List<AllowedTokenModel>> GetAllowedTokens()
    {
        string key = "allowed_tokens";
        return await this.cache.GetOrCreateAsync(key, async cacheEntry =>
        {
            cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(10);
            var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
            if (string.IsNullOrEmpty(assets?.Data))
            {
                return new List<AllowedTokenModel>() { };
            }
            // JSON text "null" deserializes to null here, unlike the empty-list result for missing
            // data above.
            return JsonConvert.DeserializeObject<List<AllowedTokenModel>>(assets.Data);

        });
    }

    public async Task<List<string>> GetAllowedIpAddresses()
    {
        string key = "available_ips";
        return await this.cache.GetOrCreateAsync(key, async cacheEntry =>
        {
            cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(10);
            var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
            if (string.IsNullOrEmpty(assets?.Data))
            {
                return new List<string>();
            }
            return JsonConvert.DeserializeObject<List<string>>(assets.Data);

        });
    }


    public async Task<List<AllowedTokenModel>> GetAllowedStakedTokens()
    {
        string key = "allowed_staked_tokens";
        return await this.cache.GetOrCreateAsync(key, async cacheEntry =>
        {
            cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(10);
            var assets = await db.GameAssets.Where(x => x.Key.ToLower() == key).FirstOrDefaultAsync();
            if (string.IsNullOrEmpty(assets?.Data))
            {
                return new List<AllowedTokenModel>() { };
            }
            return JsonConvert.DeserializeObject<List<AllowedTokenModel>>(assets.Data);

        }) ?? new List<AllowedTokenModel>();
    }

}
