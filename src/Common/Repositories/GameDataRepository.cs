/*
 * Serves versioned game-data tables from an in-process memory cache and loads them from the
 * database on a miss. A table can come back as typed rows parsed from CSV or as a JSON rendering
 * of the same CSV. The class also caches each version's table-key list and a status check for
 * build versions. Invalidation goes over a Redis pub/sub channel: the Delete methods publish a
 * cache key or a command, and every subscribed instance, this one included, removes matching
 * entries from its own memory cache. The memory cache cannot be enumerated, so cacheKeys records
 * which keys this instance filled, which lets version-wide and full clears find them.
 */
using System.IO;
using System.Text;
using Common.Data;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.GameData;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using StackExchange.Redis;
using System.Collections.Concurrent;
using System.Globalization;
using WelsaLor.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;

namespace Common.Repositories
{
    public class GameDataRepository
    {
        /// <summary>
        /// Process-local store for every loaded value. Entries live for one month unless a channel
        /// message removes them or a shorter expiry is set.
        /// </summary>
        private readonly IMemoryCache cache;
        private readonly IConnectionMultiplexer redis;
        /// <summary>
        /// Used both to receive invalidation messages and to publish them.
        /// </summary>
        private readonly ISubscriber sub;
        /// <summary>
        /// Read only for API_VERSION in VersionHasErrorCode.
        /// </summary>
        private readonly IConfiguration config;
        private readonly ILogger<GameDataRepository> logger;

        /// <summary>
        /// Key shapes built by the GetRedisKeyFor methods. For version 2.4 they give
        /// gamedata_keys_2.4, raw_Items_2.4, Items_2.4 and isEnabled_2.4. These strings are both
        /// memory-cache keys and channel messages.
        /// </summary>
        private const string GAMEDATA_KEYS_CACHE_KEY = "gamedata_keys";
        private const string RAW_DATA_CACHE_KEY_PREFIX = "raw_";
        private const string ISENABLED_CACHE_KEY_PREFIX = "isEnabled_";
        
        /// <summary>
        /// Every instance subscribes to this channel. A message is either a cache key or one of the
        /// two commands below.
        /// </summary>
        public const string CHANNEL_NAME = "GameDataTableChanged";
        /// <summary>
        /// Prefix of a command message; the text after it is a version, as in
        /// GameDataTableChanged_removeByVersion_2.4.
        /// </summary>
        public const string CACHE_REMOVE_BY_VERSION_KEY = "GameDataTableChanged_removeByVersion_";
        /// <summary>
        /// Whole-message command that removes every tracked entry.
        /// </summary>
        public const string CACHE_CLEAR = "GameDataTableChanged_clear";

        /// <summary>
        /// Works as a thread-safe set of the cache keys this instance filled; the values are always
        /// true. The channel handler enumerates it because the memory cache cannot list its own
        /// keys. A key that expires stays here until a message removes it.
        /// </summary>
        private ConcurrentDictionary<string, bool> cacheKeys;

        /// <summary>
        /// The game-data and localization versions of a build's GameVersions row; null when no row
        /// matches.
        /// </summary>
        public static readonly Func<GameContext, string, GameDataVersionRec> CompiledVersionsQuery =
            EF.CompileQuery((GameContext gameContext, string build) => gameContext.GameVersions
                .Where(x => x.Version == build)
                .Select(x => new GameDataVersionRec(x.GameDataVersion, x.LocalizationVersion))
                .FirstOrDefault());

        /// <summary>
        /// The game-data and localization versions of a worker's WorkerStates row for an API
        /// version; null when no row matches.
        /// </summary>
        public static readonly Func<GameContext, string, string, GameDataVersionRec> CompiledWorkerStateQuery =
            EF.CompileQuery((GameContext gameContext, string workerName, string apiVersion) => gameContext.WorkerStates
                .Where(x => x.WorkerName == workerName && x.ApiVersion == apiVersion)
                .Select(x => new GameDataVersionRec(x.GameDataVersion, x.LocalizationVersion))
                .FirstOrDefault());

        /// <summary>
        /// Subscribes at construction, so invalidations arrive for the instance's whole life. The
        /// handler can run at the same time as loaders that touch the same cache and cacheKeys.
        /// </summary>
        public GameDataRepository(IMemoryCache cache, IConnectionMultiplexer redis, IConfiguration config, ILogger<GameDataRepository> logger)
        {
            this.cache = cache;
            this.redis = redis;
            this.config = config;
            this.logger = logger;
            sub = this.redis.GetSubscriber();

            cacheKeys = new ConcurrentDictionary<string, bool>();

            sub.Subscribe(RedisChannel.Literal(CHANNEL_NAME), (channel, message) =>
            {
                // removes all values for specific version - example version 2.4
                if (message.ToString().StartsWith(CACHE_REMOVE_BY_VERSION_KEY))
                {
                    // Takes the text after the last occurrence of the prefix and adds a leading
                    // underscore. For example, "..._removeByVersion_2.4" gives "_2.4", which
                    // matches Items_2.4, raw_Items_2.4, gamedata_keys_2.4 and isEnabled_2.4 but
                    // not Items_12.4.
                    var version = "_" + message.ToString().Split(CACHE_REMOVE_BY_VERSION_KEY).LastOrDefault();

                    // Only keys this instance tracked are visited. ConcurrentDictionary allows
                    // entries to be removed while it is being enumerated.
                    foreach (var key in cacheKeys.Where(x => x.Key.EndsWith(version)))
                    {
                        cache.Remove(key.Key);
                        cacheKeys.Remove(key.Key, out _);

                        logger.LogWarning($"OnRedisUpdateVersion {key.Key}");
                    }
                }
                // Removes only that key from the cache: it says whether the version is enabled or disabled.
                else if (message.ToString().StartsWith(ISENABLED_CACHE_KEY_PREFIX))
                {
                    // Unlike the generic branch, this removal does not check cacheKeys first. Any
                    // message starting with isEnabled_ lands here.
                    cache.Remove(message.ToString());
                    // The RedisValue message converts to the string key here.
                    cacheKeys.Remove(message, out _);

                    logger.LogWarning("OnRedisIsVersionEnabled " + message.ToString());
                }
                // removes everything from cache
                else if (message.ToString() == CACHE_CLEAR)
                {
                    // Only tracked keys are removed, so entries that other code stored in the same
                    // memory cache are untouched.
                    foreach (var key in cacheKeys)
                    {
                        cache.Remove(key.Key);
                    }
                    
                    logger.LogWarning("OnRedisClearCache");

                    cacheKeys.Clear();
                }
                // removes specific key from cache
                else
                {
                    // check if we have this specific key, since multiple services can subsribe to this channel
                    if (cacheKeys.ContainsKey(message.ToString()))
                    {
                        // Handles the keys from GetRedisKeyForGameData, GetRedisKeyForJsonGameData
                        // and GetRedisKeyForKeys.
                        cache.Remove(message.ToString());
                        cacheKeys.Remove(message, out _);

                        logger.LogWarning("OnRedisUpdateTable " + message.ToString());
                    }
                }
            });
        }
        
        /// <summary>
        /// Returns the typed rows of table key for version, cached under key_version, for example
        /// Items_2.4. An empty list from a missing row or an empty version is cached for the full
        /// month. A parse exception propagates and nothing is stored.
        /// </summary>
        public async Task<List<T>> GetGameData<T>(string key, string version, GameDataContext gameDataContext) where T : IGameData
        {
            string gameDataKey = GetRedisKeyForGameData(key, version);
            
            // The cache stores the list reference, so every caller gets the same List instance
            // until it is removed.
            return await cache.GetOrCreateAsync(gameDataKey, async cacheEntry =>
            {
                cacheEntry.AbsoluteExpiration = DateTime.Now.AddMonths(1);
                var gameData = await ParseGameDataFromDb<T>(key, version,gameDataContext);
                // Recorded inside the factory, so only keys this instance actually filled are
                // tracked, and after the load, so an eviction during the load cannot untrack the
                // value stored next.
                cacheKeys[gameDataKey] = true;
                
                return gameData;
            });
        }

        /// <summary>
        /// Lists the table keys stored for a version, leaving out the Localization row. The list is
        /// cached under gamedata_keys_version, and DeleteKeysFromMemCache publishes that key to
        /// drop it.
        /// </summary>
        public async Task<string[]> GetGameDataKeys(string version, GameDataContext gameDataContext)
        {
            var key = GetRedisKeyForKeys(version);
            
            return await cache.GetOrCreateAsync(key, async cacheEntry =>
            {
                cacheEntry.AbsoluteExpiration = DateTime.Now.AddMonths(1);
                
                var keys = await gameDataContext.GameDatas.Where(x => x.Version == version && x.Key != "Localization").Select(x => x.Key).ToArrayAsync();
                cacheKeys[key] = true;
                return keys;
            });
        }

        /// <summary>
        /// Returns the table rendered as indented JSON. It is cached under raw_key_version apart
        /// from the typed rows, which is why DeleteRedisKeyValue publishes both keys.
        /// </summary>
        public async Task<BaseResponse<GameDatasResponse.TableClass>> GetGameDataJson(string key, string version, GameDataContext gameDataContext)
        {
            var rawKey = GetRedisKeyForJsonGameData(key, version);
            
            return await cache.GetOrCreateAsync(rawKey, async cacheEntry =>
            {
                cacheEntry.AbsoluteExpiration = DateTime.Now.AddMonths(1);
                
                logger.LogWarning($"GetGameData getting data from db - {key}, {version}");
                
                var gameDataJson = await GetGameDataJsonFromDb(key, version, gameDataContext);
                cacheKeys[rawKey] = true;
                return gameDataJson;
            });
        }

        /// <summary>
        /// Checks whether a build version may be served, at most once per cache period. It opens
        /// its own service scope for GameContext because no context is passed in. resp always
        /// receives the cached response with its error code and any parameters, and the method
        /// returns what IsError reports for it.
        /// </summary>
        public bool VersionHasErrorCode(string version, IServiceScopeFactory serviceScopeFactory, out BaseResponse resp)
        {
            var key = GetRedisKeyForIsEnabled(version);
            resp = cache.GetOrCreate(key, (cacheEntry) =>
            {
                cacheEntry.AbsoluteExpiration = DateTime.Now.AddMonths(1);
                // Tracked before the query runs, unlike the other loaders, so the key is already
                // in cacheKeys during the load.
                cacheKeys[key] = true;
                
                using var scope = serviceScopeFactory.CreateScope();
                using var dbGame = scope.ServiceProvider.GetService<GameContext>();
                var versionDb = dbGame.GameVersions.AsNoTracking().Where(x => x.Version == version).FirstOrDefault();

                if (versionDb == null || !versionDb.IsEnabled)
                {
                    // If we dont have a version we should not keep a false positive cached for long
                    if (versionDb == null)
                        cacheEntry.AbsoluteExpiration = DateTime.Now.AddMinutes(1);

                    return new BaseResponse
                    {
                        ErrorCode = "SR_VersionIsDisabled"
                    };
                }
                
                // Checked only after the enabled check, so a disabled version that is also under
                // maintenance reports SR_VersionIsDisabled.
                if (versionDb.IsOnMaintenance)
                {
                    return new BaseResponse
                    {
                        ErrorCode = "SR_VersionIsUnderMaintenance",
                        MessageParameters = new string[] {versionDb.MaintenanceMessage}
                    };
                }

                // A row with ApiVersion 1.0 passes under any configured API_VERSION. For example,
                // with API_VERSION 2.0, rows of 2.0 or 1.0 pass and a row of 1.5 yields
                // SR_ApiVersionMismatch.
                if (versionDb.ApiVersion != config.GetValue<string>("API_VERSION") && versionDb.ApiVersion != "1.0")
                {
                    return new BaseResponse
                    {
                       ErrorCode = "SR_ApiVersionMismatch"
                    };
                }
                    
                // This empty response is the cached success result and lasts a month.
                return new BaseResponse();
            });
        
            return resp.IsError();
        }

        /// <summary>
        /// For example, Items and 2.4 give raw_Items_2.4; publishing that string invalidates the
        /// JSON form.
        /// </summary>
        public static string GetRedisKeyForJsonGameData(string key, string version)
        {
            return RAW_DATA_CACHE_KEY_PREFIX + key + "_" + version;
        }
        
        /// <summary>
        /// For example, Items and 2.4 give Items_2.4, the key of the typed rows.
        /// </summary>
        public static string GetRedisKeyForGameData(string key, string version)
        {
            return key + "_" + version;
        }
        
        /// <summary>
        /// For example, 2.4 gives isEnabled_2.4, which the handler's isEnabled branch matches by
        /// prefix.
        /// </summary>
        public static string GetRedisKeyForIsEnabled(string version)
        {
            return ISENABLED_CACHE_KEY_PREFIX + version;
        }
        
        /// <summary>
        /// For example, 2.4 gives gamedata_keys_2.4.
        /// </summary>
        public static string GetRedisKeyForKeys(string version)
        {
            return GAMEDATA_KEYS_CACHE_KEY + "_" + version;
        }

        /// <summary>
        /// Parses the CSV stored for key and version into T records with CsvHelper, using the
        /// invariant culture and a header row. It returns an empty list when version is empty or no
        /// row matches. Any failure in the try block is rethrown as a plain Exception that carries
        /// only the inner message.
        /// </summary>
        public async Task<List<T>> ParseGameDataFromDb<T>(string key, string version, GameDataContext gameDataContext) where T : IGameData
        {
            if (string.IsNullOrEmpty(version))
            {
                logger.LogError("GetGameDataFromDb version " + version + " contains empty value in localization or game data version");
                return new List<T>();
            }

            var gameDatas = await gameDataContext.GameDatas.AsNoTracking().FirstOrDefaultAsync(x => x.Key == key && x.Version == version);

            if (gameDatas == null)
            {
                return new List<T>();
            }

            var value = gameDatas.Value;
            
            try
            {
                logger.LogInformation("GetGameDataFromDb parsing " + key + " to type T");
                
                var separator = ",";
                
                // A first line such as "sep=;" sets the delimiter to the rest of that line without
                // a line-ending CR, here ";". That line is then removed before CSV parsing.
                if (value.StartsWith("sep="))
                {
                    // With CRLF line endings, "sep=;\r\nId;Name" splits into "sep=;\r" and
                    // "Id;Name", and the rest is rejoined with \n. A value holding only the sep
                    // line leaves nothing for Aggregate, which throws and is rethrown below.
                    var arrayValues = value.Split("\n");
                    separator = arrayValues[0].Substring(4).TrimEnd('\r');
                    
                    value = arrayValues.Skip(1).Aggregate((x, y) => x + "\n" + y);
                }
                
                // The possibly rewritten text is encoded as UTF-8 so CsvHelper can read it as a
                // stream.
                using var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(value)));
                var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HasHeaderRecord = true,
                    Delimiter = separator,
                    Encoding = Encoding.UTF8,
                };
                
                using var csv = new CsvReader(reader, csvConfig);
        
                // Read and ReadHeader take the header row. The second Read moves past the row
                // after it, which GetGameDataJsonFromDb treats as the type row, so that row is not
                // bound as a record.
                csv.Read();
                csv.ReadHeader();
                csv.Read();
                
                // ToList runs the lazy enumeration here, inside the try, so binding errors are
                // caught and rethrown below.
                return csv.GetRecords<T>().ToList();
            }
            catch (Exception ex)
            {
                throw new Exception($"GetGameDataFromDb error parsing {key} to type {nameof(T)}: {ex.Message}");
            }
        }

        /// <summary>
        /// Renders the stored CSV as an indented JSON array with one object per data row. The
        /// expected layout is an optional sep= line, a header row of property names, a row of
        /// column types, then data rows. A missing row, or an empty stored value, gives an empty
        /// Value with the table name and no error code.
        /// </summary>
        private async Task<BaseResponse<GameDatasResponse.TableClass>> GetGameDataJsonFromDb(string key, string version, GameDataContext gameDataContext)
        {
            var gameDatas = await gameDataContext.GameDatas.FirstOrDefaultAsync(x => x.Key == key && x.Version == version);

            if (gameDatas == null)
            {
                logger.LogError($"GetGameDataJsonFromDb gameDatas is null for version {version}, gameData version {version} and table {key}");
                
                return new BaseResponse<GameDatasResponse.TableClass>
                {
                    Data = new GameDatasResponse.TableClass()
                    {
                        Name = key, 
                        Value = ""
                    }
                };
            }

            // The writer fills sb through sw. Its using declaration disposes it at the end of the
            // if block, before sb is read.
            var sb = new StringBuilder();
            var sw = new StringWriter(sb);
            
            if (gameDatas.Value != "")
            {
                using JsonWriter writer = new JsonTextWriter(sw);
            
                writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                
                string separator = ",";
                string[] lines = gameDatas.Value.Split('\n');

                // Same sep= rule as ParseGameDataFromDb.
                if (lines[0].StartsWith("sep="))
                {
                    separator = lines[0].Substring(4).TrimEnd('\r');
                    lines = lines.Skip(1).ToArray();
                }

                // Maps each column index to a type, matching names in any case; an unknown type
                // name is written as a string.
                var typeDictionary = new Dictionary<int, GameDataTypes>();
                var headerRow = lines[0].Split(separator);
                // A value with a header but no type row throws here, uncaught, and nothing is
                // cached.
                var typeRow = lines[1].Split(separator);
                for (int i = 0; i < typeRow.Length; i++)
                {
                    typeDictionary[i] = typeRow[i].ToLower() switch
                    {
                        "bool" => GameDataTypes.@bool,
                        "int" => GameDataTypes.@int,
                        "string" => GameDataTypes.@string,
                        "decimal" => GameDataTypes.@decimal,
                        "datetime" => GameDataTypes.DateTime,
                        _ => GameDataTypes.@string,
                    };
                }

                // For example, header Id,Name,Price with types int,string,decimal and row
                // 1,Sword,-1.5 gives {"Id": 1, "Name": "Sword", "Price": -1.5}.
                writer.WriteStartArray();
                // Empty lines, such as the one after a final newline, hold no row.
                foreach (string line in lines.Skip(2).Where(x => x != ""))
                {
                    writer.WriteStartObject();
                    // Cells match header and type by position; a row with fewer cells than the
                    // header leaves out the trailing properties.
                    string[] values = line.Split(separator);
                    
                    for (int i = 0; i < values.Length; i++)
                    {
                        writer.WritePropertyName(headerRow[i]);
                        // Blank or whitespace-only cells become JSON null whatever the column
                        // type.
                        if (!string.IsNullOrWhiteSpace(values[i]))
                        {
                            switch (typeDictionary[i])
                            {
                                case GameDataTypes.@int:
                                    // A non-numeric cell throws out of the method uncaught, and
                                    // the cache stores nothing for the key.
                                    writer.WriteValue(int.Parse(values[i]));
                                    break;
                                case GameDataTypes.@decimal:
                                    // A leading sign and a decimal point are read, so "-1.5"
                                    // parses; a thousands separator is rejected.
                                    writer.WriteValue(decimal.Parse(values[i], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
                                    break;
                                case GameDataTypes.DateTime:
                                    // Parsed with the current culture, unlike decimal cells.
                                    writer.WriteValue(DateTime.Parse(values[i]));
                                    break;
                                case GameDataTypes.@bool:
                                    // Accepts true or false in any letter case.
                                    writer.WriteValue(bool.Parse(values[i]));
                                    break;
                                case GameDataTypes.@string:
                                    writer.WriteValue(values[i]);
                                    break;
                            }
                        }
                        else
                        {
                            writer.WriteNull();
                        }
                    }

                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            }

            return new BaseResponse<GameDatasResponse.TableClass>
            {
                Data = new GameDatasResponse.TableClass()
                {
                    Name = key, 
                    Value = sb.ToString()
                }
            };
        }
        
        /// <summary>
        /// Publishes the message to every subscriber of the channel, this instance included. The
        /// local entry is removed when the message arrives on the subscription, not within this
        /// call.
        /// </summary>
        public async Task RemoveFromCache(string message)
        {
            await sub.PublishAsync(RedisChannel.Literal(CHANNEL_NAME), message);
        }
        
        /// <summary>
        /// For example, 2.4 sends GameDataTableChanged_removeByVersion_2.4, which drops every
        /// tracked key ending in _2.4 on all instances.
        /// </summary>
        public async Task DeleteRedisVersion(string version)
        {
            await RemoveFromCache(CACHE_REMOVE_BY_VERSION_KEY + version);
        }

        /// <summary>
        /// Removes the tracked entries on every subscribed instance.
        /// </summary>
        public async Task DeleteRedisCache()
        {
            await RemoveFromCache(CACHE_CLEAR);
        }

        /// <summary>
        /// Drops both cached forms of one table, the JSON rendering and the typed rows; the key
        /// list and the version status stay cached.
        /// </summary>
        public async Task DeleteRedisKeyValue(string key, string version)
        {
            await RemoveFromCache(GetRedisKeyForJsonGameData(key, version));
            await RemoveFromCache(GetRedisKeyForGameData(key, version));
        }

        /// <summary>
        /// Publishes the same two messages for each key at once and waits for all of them; an empty
        /// list publishes nothing.
        /// </summary>
        public async Task DeleteRedisKeyValues(List<string> keys, string version)
        {
            var redisTasks = new List<Task>();
            
            foreach (var key in keys)
            {
                redisTasks.Add(RemoveFromCache(GetRedisKeyForJsonGameData(key, version)));
                redisTasks.Add(RemoveFromCache(GetRedisKeyForGameData(key, version)));
            }
            
            await Task.WhenAll(redisTasks);
        }

        /// <summary>
        /// Remove the cached GameData key list for a version from memory cache
        /// </summary>
        /// <param name="version">Current GameData version, parameter required</param>
        /// <param name="isLocal">If calling removing from within api itself, don't publish the removal</param>
        /// <returns></returns>
        public async Task DeleteKeysFromMemCache(string version, bool isLocal = false)
        {
            // removing from redis will trigger this service as well
            if (!isLocal)
            {
                // The key reaches the handler's generic branch, which removes it where tracked.
                // With isLocal true this method does nothing.
                await RemoveFromCache(GetRedisKeyForKeys(version));
            }
        }


        /// <summary>
        /// Stores ids for GameData and Localization
        /// </summary>
        public record GameDataVersionRec(string GameDataVersion, string LocalizationVersion);
    }
}
