/*
 * Manages matchmaking tickets and game rooms kept as JSON strings in two Redis databases, and
 * holds the pure helpers that score teams and rooms from those tickets. A ticket is created in
 * Waiting state under a key that encodes its Photon region and API version. State changes can be
 * queued as short-lived Redis keys, which UpdateTicketsStateByQueue later applies through
 * UpdateTicketState; that method also writes a TicketStateLog row through a scoped GameContext.
 * CanJoinRoom combines room data, the active tickets derived from all tickets, and the segment
 * helpers to decide whether a ticket may enter a room. Most Redis-facing methods log exceptions
 * and return null, false or an error code instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Abstraction.Services;
using Common.Data.Entities.GameContext;
using Common.Dto;
using Common.Dto.Matchmaker;
using Common.Dto.Player;
using Common.Dto.Utils;
using Common.Matchmaker;
using GeoCoordinatePortable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Common.Services
{
	public class MatchmakingUtilService : IMatchmakingUtilService
	{
		/// <summary>
		/// Database numbers come from configuration; a missing key yields 0, so tickets and rooms
		/// would then share Redis database 0.
		/// </summary>
		private readonly int _redisTicketsDatabaseInt;
        private readonly int _redisRoomsDatabaseInt;
        /// <summary>
        /// Ping cutoff used by GetPhotonRegion: a measured region counts only when its Ping90Ms is
        /// strictly below this value.
        /// </summary>
        private readonly int _minPingThreshold;
        private readonly IConfiguration _configuration;

        private readonly IServiceProvider _serviceProvider;
        private readonly IServiceScopeFactory _scopeFactory;

        private readonly IDatabase _redisRoomsDatabase;
        private readonly IDatabase _redisTicketsDatabase;

        /// <summary>
        /// Key scans (Keys, KeysAsync) run only against the first endpoint of the multiplexer, so
        /// keys held on any other endpoint are not listed.
        /// </summary>
        private readonly IServer _redisServer;

        private readonly ILogger<MatchmakingUtilService> _logger;

        private readonly RedisConvertService _redisConvertService;

        /// <summary>
        /// Read once at construction and baked into every ticket key, the ticket scan patterns and
        /// new tickets, so a configuration change needs a new instance to take effect here.
        /// </summary>
        private readonly string API_VERSION;

        /// <summary>
        /// Prefix of ticket keys; TICKETS_STATE_QUEUE_PREFIX below is the prefix of the pending
        /// state-change keys, which live in the same tickets database.
        /// </summary>
        private readonly string TICKETS_QUEUE_PREFIX;
        private readonly string TICKETS_STATE_QUEUE_PREFIX;
        public MatchmakingUtilService(IConfiguration configuration, IServiceScopeFactory scopeFactory,
            ILoggerFactory loggerFactory, IConnectionMultiplexer connectionMultiplexer,
            IServiceProvider serviceProvider, RedisConvertService redisConvertService)
        {
            _configuration = configuration;
            _logger = loggerFactory.CreateLogger<MatchmakingUtilService>();
            _redisTicketsDatabaseInt = configuration.GetValue<int>("Redis:RedisTicketsDatabaseInt");
            _redisRoomsDatabaseInt = configuration.GetValue<int>("Redis:RedisRoomsDatabaseInt");
            _minPingThreshold = configuration.GetValue<int>("MinPingThreshold");
            _redisServer = connectionMultiplexer.GetServer(connectionMultiplexer.GetEndPoints().First());
            _redisTicketsDatabase = connectionMultiplexer.GetDatabase(_redisTicketsDatabaseInt);
            _redisRoomsDatabase = connectionMultiplexer.GetDatabase(_redisRoomsDatabaseInt);
            _redisConvertService = redisConvertService;
            _scopeFactory = scopeFactory;
            _serviceProvider = serviceProvider;

            // Must run after _configuration is assigned, because GetApiVersion reads that field.
            API_VERSION = GetApiVersion();
            TICKETS_QUEUE_PREFIX = _configuration.GetValue<string>("TicketsQueuePrefix");
            TICKETS_STATE_QUEUE_PREFIX = _configuration.GetValue<string>("TicketStateChangeQueuePrefix");
        }

        /// <summary>
        /// Reads configuration on every call, unlike the cached API_VERSION field.
        /// </summary>
        public string GetApiVersion()
        {
            return _configuration.GetValue<string>("API_VERSION");
        }

        /// <summary>
        /// Builds prefix:region:version:guid; IsTicketIdInAvailablePhotonRegion relies on the
        /// region being the second colon-separated part, and GetAllTickets matches this shape with
        /// wildcards.
        /// </summary>
        public string GetTicketsQueueKey(string photonRegion, Guid ticketGuid)
        {
            return $"{TICKETS_QUEUE_PREFIX}:{photonRegion}:{API_VERSION}:{ticketGuid}";
        }
        /// <summary>
        /// The key holds both state and ticket id, so repeated requests for the same ticket and
        /// state overwrite one key, while different target states for one ticket coexist as
        /// separate keys.
        /// </summary>
        public string GetChangeTicketStateQueueKey(string ticketId, MatchmakerTicketStateEnum state)
        {
            return $"{TICKETS_STATE_QUEUE_PREFIX}:{state}:{ticketId}";
        }
        /// <summary>
        /// Flattens the main ticket fields into one line for logs; a null ticket gives a fixed text
        /// instead of throwing.
        /// </summary>
        public static string LogTicketInfo(MatchmakerTicketRedisModel ticket)
        {
            if (ticket == null)
            {
                return "Null ticket to log";
            }

            return
                $"TicketId - {ticket.Id} Event - {ticket.EventId} Mmr - {ticket.PlayerMmr} Power - {ticket.PlayerPower} AccountId - {ticket.AccountId} Ip - {ticket.Ip} PhotonVersion - {ticket.GameVersion} State - {ticket.State} Expired - {ticket.Expired} PlayerMatchesPlayed - {ticket.PlayerMatchesPlayed}";
        }

        /// <summary>
        /// Underscore-joined room key; GetAllAppRooms scans by its app id and version prefix, and
        /// CanJoinRoom compares it against excluded room keys.
        /// </summary>
        public static string GetRoomKey(string photonAppId, string gameVersion, string photonRegion, string sessionName)
        {
            return $"{photonAppId}_{gameVersion}_{photonRegion}_{sessionName}";
        }

        /// <summary>
        /// Weighted toward the strongest player: the maximum MMR counts twice, the minimum once,
        /// and the sum is divided by three with integer truncation. Middle values are ignored.
        /// </summary>
        public static int GetTeamMmr(List<MatchmakerTicketRedisModel> tickets)
        {
            if (tickets.Count <= 0)
            {
                return 0;
            }

            // Example: MMRs 900, 1000 and 1200 give (2*1200 + 900) / 3 = 3300 / 3 = 1100. An empty
            // list returns 0 above, which CanJoinRoom treats as a room with no rating.
            return (2 * tickets.Max(t => t.PlayerMmr) + tickets.Min(t => t.PlayerMmr)) / 3;
        }

        /// <summary>
        /// Total, not average, of ticket power; an empty list yields 0.
        /// </summary>
        public static decimal GetTeamPower(List<MatchmakerTicketRedisModel> tickets)
        {
            if (tickets.Count <= 0)
            {
                return 0;
            }

            return tickets.Sum(x => x.PlayerPower);
        }

        /// <summary>
        /// Mean ticket power; the empty check avoids Average throwing on an empty sequence.
        /// </summary>
        public static decimal GetAverageTicketsPower(List<MatchmakerTicketRedisModel> tickets)
        {
            if (tickets.Count <= 0)
            {
                return 0;
            }

            return tickets.Select(x => x.PlayerPower).Average();
        }

        /// <summary>
        /// Same weighting as the list overload, for callers that already know the extremes; example
        /// max 1500, min 600 gives (3000 + 600) / 3 = 1200.
        /// </summary>
        public static int GetTeamMmr(int maxMmr, int minMmr)
        {
            return (2 * maxMmr + minMmr) / 3;
        }

        /// <summary>
        /// Player power is character power plus weapon power, each computed by the named WelsaLor
        /// services from the setup levels and a multiplier taken from constants.
        /// </summary>
        public decimal GetPlayerPower(PlayerMatchSetupInfoDto playerSetupInfo, Dictionary<string, decimal> constants)
        {

            // A missing multiplier is logged and replaced by 1, so the calculation still yields a
            // value rather than failing; the same fallback applies to all four constants.
            if (!constants.TryGetValue("power_calculation_multiplier_character_level", out var characterLevelMultiplier))
            {
                _logger.LogError("[GetPlayerPower] Failed to get constant for power_calculation_multiplier_character_level");
                characterLevelMultiplier = 1;
            }

            if (!constants.TryGetValue("power_calculation_multiplier_character_tier", out var characterTierMultiplier))
            {
                _logger.LogError("[GetPlayerPower] Failed to get constant for power_calculation_multiplier_character_tier");
                characterTierMultiplier = 1;
            }

            if (!constants.TryGetValue("power_calculation_multiplier_weapon_level", out var weaponLevelMultiplier))
            {
                _logger.LogError("[GetPlayerPower] Failed to get constant for power_calculation_multiplier_weapon_level");
                weaponLevelMultiplier = 1;
            }

            if (!constants.TryGetValue("power_calculation_multiplier_weapon_rank", out var weaponRankMultiplier))
            {
                _logger.LogError("[GetPlayerPower] Failed to get constant for power_calculation_multiplier_weapon_rank");
                weaponRankMultiplier = 1;
            }

            // Character level and tier feed the character part; weapon level and stars, with the
            // weapon rank multiplier, feed the weapon part.
            return WelsaLor.Services.CharacterService.GetCharacterPower(playerSetupInfo.CharacterLevel, characterLevelMultiplier,
                playerSetupInfo.CharacterTier, characterTierMultiplier) + WelsaLor.Services.WeaponService.GetWeaponPower(playerSetupInfo.WeaponLevel,
                weaponLevelMultiplier, playerSetupInfo.WeaponStars, weaponRankMultiplier);
        }

        /// <summary>
        /// Sums GetPlayerPower over every player, so a missing constant is logged once per player;
        /// an empty list gives 0.
        /// </summary>
        public decimal GetTeamPower(List<PlayerMatchSetupInfoDto> playersSetupInfo, Dictionary<string, decimal> constants)
        {
            decimal teamPower = 0;
            foreach (var playerSetupInfo in playersSetupInfo)
            {
                teamPower += GetPlayerPower(playerSetupInfo, constants);
            }

            return teamPower;
        }

        /// <summary>
        /// Averages power only over the room's active tickets, so expired, stale or unmatched
        /// tickets do not affect the result.
        /// </summary>
        public static decimal GetRoomAveragePower(PhotonGameRoom room, List<MatchmakerTicketRedisModel> tickets)
        {
            var activeTickets = GetRoomActiveTickets(room, tickets);
            return GetAverageTicketsPower(activeTickets);
        }

        /// <summary>
        /// Rating uses the weighted max/min formula over active tickets only; 0 means no active
        /// ticket was found.
        /// </summary>
        public static int GetRoomRating(PhotonGameRoom room, List<MatchmakerTicketRedisModel> tickets)
        {
            var activeTickets = GetRoomActiveTickets(room, tickets);
            return GetTeamMmr(activeTickets);
        }

        /// <summary>
        /// Orders hosting region names by great-circle distance from the given point, nearest
        /// first, using GeoCoordinate.GetDistanceTo.
        /// </summary>
        public List<string> SortGeoCoordinatesByLatLong(Dictionary<string, GeoCoordinate> geoCoordinatesByHostingRegion, float latitude, float longitude)
        {
            try
            {
                if (geoCoordinatesByHostingRegion == null || geoCoordinatesByHostingRegion.Count == 0)
                {
                    _logger.LogError("Failed to sort geo coordinates, geoCoordinatesByHostingRegion  is empty");
                    return new List<string>();
                }

                // A point of exactly 0,0 is treated as unknown position, so the keys come back in
                // dictionary order rather than sorted.
                if (latitude == 0 && longitude == 0)
                {
                    _logger.LogError("Failed to sort geo coordinates, latitude is 0 and longitude is 0");
                    return geoCoordinatesByHostingRegion.Keys.ToList();
                }

                // A new GeoCoordinate is built for each comparison; its constructor throws on
                // out-of-range latitude or longitude, which the catch turns into an empty list.
                return geoCoordinatesByHostingRegion
                    .OrderBy(x => x.Value.GetDistanceTo(new GeoCoordinate(latitude, longitude))).Select(x => x.Key).ToList();
            }
            catch (Exception ex)
            {
                // The dictionary is known non-null here because null and empty were handled before
                // any code that can throw.
                _logger.LogError("Failed to sort preferred hosting regions: " + JsonConvert.SerializeObject(geoCoordinatesByHostingRegion.Keys));
                return new List<string>();
            }
        }

        /// <summary>
        /// Maps a hosting provider's region name to a Photon region code; names must match exactly,
        /// including spaces and case.
        /// </summary>
        public static string GetPhotonRegionByHostRegion(string hostRegion)
        {
            // Any unlisted or null name falls through to "eu".
            return hostRegion switch
            {
                "SoutheastAsia" or "AustraliaEast" or "Hong Kong" or "Singapore" or "Sydney" or "Mumbai" => "asia",
                "Amsterdam" or "Frankfurt" or "London" or "Madrid" or "Warsaw" or "WestEurope" or "NorthEurope" or "Paris" => "eu",
                "WestUs" or "Los Angeles" or "San Jose" or "Seattle" => "usw",
                "Washington DC" or "EastUs" or "Dallas" or "Miami" or "Manassas" or "New York" or "Ashburn" or "Florida" or "Chicago" => "us",
                "Sao Paulo" => "sa",
                "Seoul" => "kr",
                "Tokyo" => "jp",
                _ => "eu"
            };
        }

        /// <summary>
        /// Final states are Completed, MatchFailed, ConnectionFailed and Canceled;
        /// UpdateTicketState refuses any change away from them. Waiting, Matched and Used are not
        /// final.
        /// </summary>
        public static bool IsTicketStateFinal(MatchmakerTicketStateEnum state)
        {
            switch (state)
            {
                case MatchmakerTicketStateEnum.Completed:
                case MatchmakerTicketStateEnum.MatchFailed:
                case MatchmakerTicketStateEnum.ConnectionFailed:
                case MatchmakerTicketStateEnum.Canceled:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matched, Used and Completed tickets are valid only with a Session object; the other
        /// known states are always valid, and an unknown enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static bool IsTicketValid(MatchmakerTicketRedisModel ticket)
        {
            return ticket.State switch
            {
                MatchmakerTicketStateEnum.Canceled => true,
                MatchmakerTicketStateEnum.Waiting => true,
                MatchmakerTicketStateEnum.Matched => ticket.Session != null,
                MatchmakerTicketStateEnum.MatchFailed => true,
                MatchmakerTicketStateEnum.Used => ticket.Session != null,
                MatchmakerTicketStateEnum.ConnectionFailed => true,
                MatchmakerTicketStateEnum.Completed => ticket.Session != null,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Active tickets are those not expired, for the room's app id and version, whose session
        /// region and name match the room, and in Matched or Used state. One ticket per account is
        /// kept.
        /// </summary>
        public static List<MatchmakerTicketRedisModel> GetRoomActiveTickets(PhotonGameRoom room, List<MatchmakerTicketRedisModel> tickets)
        {
            if (tickets == null || tickets.Count == 0)
            {
                return new List<MatchmakerTicketRedisModel>();
            }

            // The filter reads t.Session without a null check, so a ticket with no Session throws
            // here; tickets created by CreateMatchmakingTicket always start with one.
            var ticketsByRoom = tickets.Where(t =>
                !t.Expired && t.PhotonAppId == room.PhotonAppId &&
                t.GameVersion == room.PhotonVersion &&
                t.Session.PhotonRegion == room.PhotonRegion &&
                t.Session.SessionName == room.Name &&
                t.State is MatchmakerTicketStateEnum.Matched or MatchmakerTicketStateEnum.Used);
            // The deferred query runs once for this count and again for the grouping below.
            if (ticketsByRoom.Count() == 0)
            {
                return new List<MatchmakerTicketRedisModel>();
            }

            // Keeps the newest ticket per account by CreatedUtc: if one account has an earlier and
            // a later ticket in the room, only the later one counts toward room size, rating and
            // power.
            return ticketsByRoom.GroupBy(x => x.AccountId)
                .ToDictionary(x => x.Key, y => y.OrderByDescending(x => x.CreatedUtc).First()).Values.ToList();
        }
        /// <summary>
        /// Returns every ticket of the current API version across all regions; null means either no
        /// keys or an error, while an empty list means keys existed but none held a readable
        /// ticket.
        /// </summary>
        public async Task<List<MatchmakerTicketRedisModel>> GetAllTickets()
        {
            try
            {
                // The first wildcard stands for the region part of the ticket key and the last for
                // the guid.
                var ticketsKey = $"{TICKETS_QUEUE_PREFIX}:*:{API_VERSION}:*";
                // ToBlockingEnumerable runs the key scan synchronously on the calling thread
                // before the batch read below.
                var ticketsRedisKeys = _redisServer.KeysAsync(_redisTicketsDatabaseInt, ticketsKey).ToBlockingEnumerable();
                // A single multi-key GET fetches all values; keys that vanished between the scan
                // and the read come back without a value.
                var ticketStrings = await _redisTicketsDatabase.StringGetAsync(ticketsRedisKeys.ToArray());

                if (ticketStrings.Length == 0)
                {
                    return null;
                }

                List<MatchmakerTicketRedisModel> tickets = new();

                // Missing values are skipped and any value that fails to deserialize is logged and
                // skipped, so one bad entry does not drop the whole batch.
                foreach (var ticketString in ticketStrings)
                {
                    if (ticketString.HasValue)
                    {
                        try
                        {
                            tickets.Add(JsonConvert.DeserializeObject<MatchmakerTicketRedisModel>(ticketString));
                        }
                        catch (Exception e)
                        {
                            _logger.LogError("[GetTicketsByRegions] Failed to deserialize ticket, ex - " + e.Message);
                        }
                    }
                }

                return tickets;
            }
            catch (Exception e)
            {
                _logger.LogError("[GetAllTickets] Failed to get tickets - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Filters the full ticket list in memory by each ticket's session region; null from
        /// GetAllTickets is passed through.
        /// </summary>
        public async Task<List<MatchmakerTicketRedisModel>> GetTicketsByRegions(List<string> photonRegions)
        {
            try
            {
                var tickets = await GetAllTickets();
                if (tickets == null)
                {
                    return null;
                }
                // A ticket with a null Session throws here and the catch returns null for the
                // whole call.
                return tickets.Where(x => photonRegions.Contains(x.Session.PhotonRegion)).ToList();
            }
            catch (Exception e)
            {
                _logger.LogError("[GetTicketsByRegions] Failed to get tickets to match - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Serializes the room through RedisConvertService and stores it under its room key; false
        /// is returned when conversion gives null, when SET fails, or on an exception.
        /// </summary>
        public async Task<bool> SaveAppRoom(PhotonGameRoom photonGameRoom, TimeSpan? redisTtl = null)
        {
            try
            {
                var photonRoomRedisModel = _redisConvertService.ToRedisPhotonRoomModel(photonGameRoom);
                if (photonRoomRedisModel == null)
                {
                    return false;
                }

                // The write is synchronous despite the async signature. A null TTL stores the room
                // without expiry.
                return _redisRoomsDatabase.StringSet(new RedisKey(GetRoomKey(photonGameRoom.PhotonAppId, photonGameRoom.PhotonVersion, photonGameRoom.PhotonRegion, photonGameRoom.Name)),
                    new RedisValue(JsonConvert.SerializeObject(photonRoomRedisModel)), redisTtl);
            }
            catch (Exception e)
            {
                _logger.LogError("[SaveAppRoom] - " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Null or empty keys, missing values and errors all return null.
        /// </summary>
        public async Task<PhotonGameRoom> GetAppRoomByKey(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return null;
                }

                // Reads a single room; the key is expected in the GetRoomKey format.
                var result = await _redisRoomsDatabase.StringGetAsync(new RedisKey(key));
                if (!result.HasValue)
                {
                    // On a miss, every key in the rooms database is listed into the warning, which
                    // scans the whole database.
                    var keys = _redisServer.Keys(_redisRoomsDatabaseInt);
                    _logger.LogWarning("[GetAppRoomByKey] Failed to find key\nKeys " + JsonConvert.SerializeObject(keys.Select(x => x.ToString())) + $" Key - {key}");
                    return null;
                }

                // Deserialization and conversion errors land in the catch below and also return
                // null.
                var photonRoomRedisModel = JsonConvert.DeserializeObject<PhotonRoomRedisModel>(result);
                return _redisConvertService.FromRedisModelToPhotonRoom(photonRoomRedisModel);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAppRoomByKey - " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Lists rooms for one app id and version across all regions and session names; null means
        /// no keys or an error.
        /// </summary>
        public async Task<List<PhotonGameRoom>> GetAllAppRooms(string photonAppId, string photonAppVersion)
        {
            try
            {
                // Matches room keys whose first two underscore-separated parts are the app id and
                // version; the region and session name are covered by the wildcard.
                var key = $"{photonAppId}_{photonAppVersion}_*";

                // Keys is lazy; ToArray below runs the scan once and materializes it.
                var keys = _redisServer.Keys(_redisRoomsDatabaseInt, key);

                var roomStrings = await _redisRoomsDatabase.StringGetAsync(keys.ToArray());

                // An empty key array produces an empty result, so a missing app or version returns
                // null here.
                if (roomStrings == null || roomStrings.Length == 0)
                {
                    _logger.LogWarning("Can't find rooms by keys in redis.\n Keys - " + JsonConvert.SerializeObject(keys));
                    return null;
                }

                List<PhotonGameRoom> rooms = new();

                foreach (var roomString in roomStrings)
                {
                    // Empty and missing values are skipped; a value that fails to deserialize
                    // throws and ends the whole call with null.
                    if (roomString.HasValue && !string.IsNullOrEmpty(roomString))
                    {
                        var photonRoomRedisModel = JsonConvert.DeserializeObject<PhotonRoomRedisModel>(roomString);
                        var photonGameRoom = _redisConvertService.FromRedisModelToPhotonRoom(photonRoomRedisModel);

                        if (photonGameRoom != null)
                        {
                            rooms.Add(photonGameRoom);
                        }
                    }
                }

                return rooms;
            }
            catch (Exception ex)
            {
                _logger.LogError("[GetAllAppRooms] Failed to get rooms - " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Resolves the concrete hosting provider service registered in the container and
        /// initializes it before returning it.
        /// </summary>
        public async Task<WelsaLor.Services.IHostingProviderService> CreateHostProviderServiceAsync(EnumHostingProvider providerType)
        {
            // Each case asks the container for a concrete class, so that class itself must be
            // registered; an unsupported enum value throws ArgumentOutOfRangeException.
            WelsaLor.Services.IHostingProviderService service = providerType switch
            {
                EnumHostingProvider.Local => (WelsaLor.Services.IHostingProviderService)_serviceProvider
                    .GetService(typeof(WelsaLor.Services.HostingProviderLocalService)),
                EnumHostingProvider.Playfab => (WelsaLor.Services.IHostingProviderService)_serviceProvider
                    .GetService(typeof(Common.Services.HostingProviderServices.HostingProviderPlayfabService)),
                EnumHostingProvider.Gameye => (WelsaLor.Services.IHostingProviderService)_serviceProvider
                    .GetService(typeof(Common.Services.HostingProviderServices.HostingProviderGameyeService)),
                _ => throw new ArgumentOutOfRangeException(nameof(providerType), providerType,
                    $"Provider type of {providerType} is not supported.")
            };

            // If the requested type is not registered, GetService returns null and this call
            // throws a NullReferenceException to the caller.
            await service.Init();

            return service;
        }

        /// <summary>
        /// Fetches and deserializes one ticket by its full Redis key; a missing key is logged as an
        /// error and returns null.
        /// </summary>
        public async Task<MatchmakerTicketRedisModel> GetTicketByKey(string ticketKey)
        {
            try
            {
                var ticketRedisValue = await _redisTicketsDatabase.StringGetAsync(ticketKey);
                if (!ticketRedisValue.HasValue)
                {
                    _logger.LogError("Failed to find ticket by id " + ticketKey);
                    return null;
                }

                return JsonConvert.DeserializeObject<MatchmakerTicketRedisModel>(ticketRedisValue);
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to get ticket by id " + ticketKey + " - " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Batch form of GetTicketsByKeys: null for null or empty input, otherwise only the tickets
        /// that exist and deserialize, so the result may be shorter than the key list.
        /// </summary>
        public async Task<List<MatchmakerTicketRedisModel>> GetTicketsByKeys(List<string> ticketKeys)
        {
            try
            {
                if (ticketKeys == null || ticketKeys.Count == 0)
                {
                    return null;
                }

                // Converts the string ids into RedisKey values so they can go in one multi-key
                // GET.
                var redisKeys = ticketKeys.Select(x => new RedisKey(x)).ToArray();

                var ticketStrings = await _redisTicketsDatabase.StringGetAsync(redisKeys);
                // With at least one key, the reply has one slot per key, so this is a guard rather
                // than the normal miss path.
                if (ticketStrings.Length == 0)
                {
                    return null;
                }

                List<MatchmakerTicketRedisModel> tickets = new();

                // Per-entry deserialization errors are logged and skipped, keeping the remaining
                // tickets.
                foreach (var ticketString in ticketStrings)
                {
                    if (ticketString.HasValue)
                    {
                        try
                        {
                            tickets.Add(JsonConvert.DeserializeObject<MatchmakerTicketRedisModel>(ticketString));
                        }
                        catch (Exception e)
                        {
                            _logger.LogError("[GetTicketsByKeys] Failed to deserialize ticket, ex - " + e.Message);
                        }
                    }
                }

                return tickets;
            }
            catch (Exception e)
            {
                _logger.LogError("[GetTicketsByKeys] Failed to get tickets - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the pending state-change entries for tickets of the current API version; null
        /// means none or an error.
        /// </summary>
        public async Task<List<TicketIdState>> GetAllTicketStateChangeQueue()
        {
            try
            {
                // A state-change key is prefix:state:ticketId, and the ticket id itself is
                // ticketsPrefix:region:version:guid. The first wildcard spans state, tickets
                // prefix and region, and the last one spans the guid.
                var storedKeysPrefix = TICKETS_STATE_QUEUE_PREFIX + ":*:" + API_VERSION + ":*";

                // SCAN runs with a page size of 250 from cursor 0 and offset 0; the enumeration
                // still walks every page.
                var ticketStateChangeRedisKeys = _redisServer.Keys(_redisTicketsDatabaseInt, storedKeysPrefix, 250, 0, 0);

                var ticketStrings = await _redisTicketsDatabase.StringGetAsync(ticketStateChangeRedisKeys.ToArray());

                // An empty array means no pending changes; callers treat null as an empty queue.
                if (ticketStrings.Length == 0)
                {
                    return null;
                }

                List<TicketIdState> tickets = new();

                foreach (var ticketString in ticketStrings)
                {
                    if (ticketString.HasValue)
                    {
                        try
                        {
                            var ticket = JsonConvert.DeserializeObject<TicketIdState>(ticketString);
                            tickets.Add(ticket);
                        }
                        catch (Exception e)
                        {
                            _logger.LogError("Failed to deserialize ticket change state model");
                        }
                    }
                }

                return tickets;
            }
            catch (Exception e)
            {
                _logger.LogError("[GetAllTicketStateChangeQueue] - " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Reads the region from the ticket id without loading the ticket: splitting on ':' takes
        /// index 1, the region in the key built by GetTicketsQueueKey, provided the prefix has no
        /// colon.
        /// </summary>
        public bool IsTicketIdInAvailablePhotonRegion(string ticketId, List<string> availablePhotonRegions)
        {
            try
            {
                // An id with no colon throws IndexOutOfRangeException, and a null id throws as
                // well; both return false.
                var ticketPhotonRegion = ticketId.Split(":")[1];
                return availablePhotonRegions.Contains(ticketPhotonRegion);
            }
            catch (Exception e)
            {
                _logger.LogError("[IsTicketIdInAvailableRegion] " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Overwrites the ticket's key with its full JSON and no TTL; the key is ticket.Id, so the
        /// id must already be set.
        /// </summary>
        public async Task<bool> SaveTicketToRedis(MatchmakerTicketRedisModel ticketToSave)
        {
            try
            {
                if (ticketToSave == null)
                {
                    _logger.LogWarning("SaveTicketToRedis - model to save is null");
                    return false;
                }
                // Stamps UpdatedUtc on the caller's object before writing; UpdateTicketState reads
                // this new value afterwards to measure time between updates.
                ticketToSave.UpdatedUtc = DateTime.UtcNow;
                var saveTicketToRedisResult = await _redisTicketsDatabase.StringSetAsync(ticketToSave.Id,
                    JsonConvert.SerializeObject(ticketToSave));

                if (!saveTicketToRedisResult)
                {
                    _logger.LogError("Failed to save ticket with new state by id " + ticketToSave.Id);
                }

                return saveTicketToRedisResult;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to save ticket " + ticketToSave.Id + " - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Prefers measured latency and falls back to the GeoIP continent; null means neither
        /// source gave a region.
        /// </summary>
        private string GetPhotonRegion(List<RegionPingResult> regionPingMap, GeoIpDto geoIpInfo)
        {
            //find the region with the lowest ping time and that ping time is lower than the ping threshold
            if (regionPingMap.Any(x => x.Succeeded && x.Ping90Ms < _minPingThreshold))
            {
                // The lowest successful ping is never above the one that passed the check, so the
                // chosen region is under the threshold. Example: with a threshold of 100,
                // successful pings of 80 and 140 pick the 80 region.
                return regionPingMap.Where(x => x.Succeeded).MinBy(x => x.Ping90Ms).BeaconSession.PhotonRegion;
            }

            //if no region has a ping time lower than the ping threshold, find the region closest to the player
            if (geoIpInfo == null)
            {
                // No region passed the ping test and there is no GeoIP data to fall back on.
                _logger.LogError("[GetPhotonRegion] - Could not get geolocation data");
                return null;
            }

            // The continent code is required by the fallback mapping below.
            if (string.IsNullOrEmpty(geoIpInfo.ContinentCode))
            {
                _logger.LogError("[GetPhotonRegion] - ContinentCode from geo-ip is null");
                return null;
            }

            // Region choice is delegated to the GeoIpDto extension mapping.
            return geoIpInfo.ContinentCodeToPhotonRegion();
        }

        /// <summary>
        /// Builds a Waiting ticket from the request, picks its region, assigns the region-based id
        /// and stores it; null is returned if any step fails.
        /// </summary>
        public async Task<MatchmakerTicketRedisModel> CreateMatchmakingTicket(CreateMatchTicketDto createTicketDto, string photonAppId)
        {
            try
            {
                // UsedTimeUtc starts at DateTime.MinValue marked as UTC and is set when a queued
                // Used state is applied. An empty Session is created so the region can be assigned
                // and so the filters that read Session do not hit null.
                var ticket = new MatchmakerTicketRedisModel()
                {
                    AccountId = createTicketDto.AccountId,
                    PhotonAppId = photonAppId,
                    Ip = createTicketDto.Ip,
                    EventId = createTicketDto.EventId,
                    GameVersion = createTicketDto.GameVersion,
                    PlayerMmr = createTicketDto.PlayerMmr,
                    PlayerPower = createTicketDto.PlayerPower,
                    PlayerMatchesPlayed = createTicketDto.PlayerMatchesPlayed,
                    RegionPingMap = createTicketDto.RegionPingMap,
                    State = MatchmakerTicketStateEnum.Waiting,
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow,
                    UsedTimeUtc = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc),
                    GeoIpInfo = createTicketDto.GeoIpInfo,
                    Session = new HostedPhotonSession(),
                    Expired = false,
                    ApiVersion = API_VERSION
                };

                // The region must be known before the id is built, since it is part of the key.
                var photonRegion = GetPhotonRegion(createTicketDto.RegionPingMap, createTicketDto.GeoIpInfo);
                if (string.IsNullOrEmpty(photonRegion))
                {
                    _logger.LogError($"[CreateMatchmakingTicket] Failed to setup photon region.\nAccount - " + createTicketDto.AccountId + ", IP - " + createTicketDto.Ip);
                    return null;
                }

                // CanJoinRoom compares this region against room.PhotonRegion.
                ticket.Session.PhotonRegion = photonRegion;

                var ticketGuid = Guid.NewGuid();
                // The key doubles as the ticket id, so every later lookup, save and state-change
                // key depends on this exact string.
                ticket.Id = GetTicketsQueueKey(photonRegion, ticketGuid);

                // Saved directly rather than through SaveTicketToRedis, so UpdatedUtc keeps the
                // creation time; no TTL is set.
                var saveTicketToRedisResult = await _redisTicketsDatabase.StringSetAsync(ticket.Id, JsonConvert.SerializeObject(ticket));
                if (!saveTicketToRedisResult)
                {
                    _logger.LogError($"{ticket.Id}: Failed to save ticket to redis");
                    return null;
                }

                return ticket;
            }
            catch (Exception e)
            {
                _logger.LogError("[CreateMatchmakingTicket] Failed to create ticket - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Applies a state change: final states are refused, expired tickets are only warned about,
        /// then the ticket is saved and a TicketStateLog row records the state and the time since
        /// the last update.
        /// </summary>
        public async Task<bool> UpdateTicketState(MatchmakerTicketRedisModel ticket, MatchmakerTicketStateEnum newState)
        {
            try
            {
                if (ticket == null)
                {
                    return false;
                }

                // Any change away from Completed, MatchFailed, ConnectionFailed or Canceled is
                // rejected, including a change to the same state.
                if (IsTicketStateFinal(ticket.State))
                {
                    _logger.LogError($"[UpdateTicketState] Cannot update state from {ticket.State} to {newState}" +
                                     $"\nTicket - {ticket.Id}");
                    return false;
                }

                // Expiry does not block the update; it is only logged.
                if (ticket.Expired)
                {
                    _logger.LogWarning($"[UpdateTicketState] Update state from {ticket.State} to {newState} called after ticket expired" +
                                       $"\nTicket - {ticket.Id}");
                }

                // The old state is kept only for the log line; the passed ticket is changed in
                // place and keeps the new state even if the save below fails.
                var oldstate = ticket.State;
                ticket.State = newState;

                // Must be read before SaveTicketToRedis, which overwrites UpdatedUtc with the
                // current time.
                var lastTimeTicketUpdated = ticket.UpdatedUtc;
                var saveTicketRedisResult = await SaveTicketToRedis(ticket);
                if (!saveTicketRedisResult)
                {
                    _logger.LogError($"[UpdateTicketState] Failed to save ticket with new state {newState}" +
                                     $"\nTicket - {ticket.Id}");

                    return false;
                }

                _logger.LogInformation($"[UpdateTicketState] [{ticket.Id}] State updated from {oldstate} to {newState}");

                // Milliseconds between the previous save and this one; for a ticket last saved 1.5
                // seconds ago this gives about 1500.
                var stateChangeDiff = ticket.UpdatedUtc.Subtract(lastTimeTicketUpdated).TotalMilliseconds;

                // A negative gap is logged and stored as its absolute value.
                if (stateChangeDiff < 0)
                {
                    _logger.LogError($"[UpdateTicketState] State change diff time is less that 0" +
                                     $"\n lastTimeTicketUpdated - {lastTimeTicketUpdated} current update time - {ticket.UpdatedUtc} Ticket - {ticket.Id}");

                    stateChangeDiff = Math.Abs(stateChangeDiff);
                }

                var ticketStateLog = new TicketStateLog()
                {
                    TicketId = ticket.Id,
                    State = newState,
                    SettingTimeUtc = ticket.UpdatedUtc,
                    TimeDiffAfterLastUpdateMs = stateChangeDiff
                };

                // A fresh async scope supplies a GameContext for this one insert, and the scope is
                // disposed when the method returns. The Redis save above is not undone if this
                // insert fails; the catch then returns false.
                using var serviceScope = _scopeFactory.CreateAsyncScope();
                var dbContext = serviceScope.ServiceProvider.GetRequiredService<WelsaLor.Data.GameContext>();
                await dbContext.TicketStateLogs.AddAsync(ticketStateLog);
                await dbContext.SaveChangesAsync();

                return true;
            }
            catch (Exception e)
            {
                _logger.LogError("[UpdateTicketState] Failed to change ticket state by id - " + e.Message + "\nTicket - " + ticket.Id);
                return false;
            }
        }

        /// <summary>
        /// Queues a requested state change instead of applying it: a small JSON entry is written
        /// and later applied by UpdateTicketsStateByQueue. A result with no ErrorCode means it was
        /// queued.
        /// </summary>
        public async Task<RequestTicketStateUpdateResult> RequestTicketStateUpdateQueue(string ticketId, MatchmakerTicketStateEnum newState)
        {
            try
            {
                // Both the ticket id and the target state are in the key, so the same request
                // twice keeps one entry.
                var redisKeyStr = GetChangeTicketStateQueueKey(ticketId, newState);
                // The entry expires after 60 seconds, so a request that is not processed in that
                // window disappears.
                var stateChangeResult = await _redisTicketsDatabase.StringSetAsync(redisKeyStr,
                    JsonConvert.SerializeObject(new TicketIdState()
                    {
                        TicketId = ticketId,
                        NewState = newState
                    }), TimeSpan.FromSeconds(60));

                if (!stateChangeResult)
                {
                    _logger.LogError(redisKeyStr + ": Failed to save updated ticket model to redis");

                    return new RequestTicketStateUpdateResult()
                    {
                        ErrorCode = "SR_Matchmaker_RedisSetFailed"
                    };
                }

                // Success is a default result object; callers tell failure apart by the ErrorCode
                // set in the other branches.
                return new RequestTicketStateUpdateResult();
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to update ticket state - " + ticketId + " , " + e.Message);
                return new RequestTicketStateUpdateResult()
                {
                    ErrorCode = "SR_Matchmaker_RequestTicketStateUpdateFailed"
                };
            }
        }

        /// <summary>
        /// A room is a practice lobby when it holds exactly one active ticket whose player has
        /// played fewer matches than tutorialBotMatchesCount.
        /// </summary>
        private bool IsPracticeMatchLobby(List<MatchmakerTicketRedisModel> activeRoomTickets, decimal tutorialBotMatchesCount)
        {
            try
            {
                // Zero players, or two or more, are never a practice lobby.
                if (activeRoomTickets.Count != 1)
                {
                    return false;
                }

                var ticket = activeRoomTickets.First();
                // Example: with tutorialBotMatchesCount 3, a lone player with 2 matches makes this
                // a practice lobby, while one with 3 does not.
                if (ticket.PlayerMatchesPlayed >= tutorialBotMatchesCount)
                {
                    return false;
                }

                _logger.LogInformation($"[IsPracticeMatchLobby] Room has practice match lobby\nRoom - {ticket.Session.SessionName} TutorialBotMatchesCount - {tutorialBotMatchesCount} {LogTicketInfo(ticket)}");
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError($"[IsPracticeMatchLobby] failed to check if lobby for practice match\n Error - {e}");
                return false;
            }
        }

        /// <summary>
        /// Runs the join checks in order, cheapest first, logs the reason for the first failure and
        /// returns false; true only if every check and each enabled filter passes.
        /// </summary>
        public bool CanJoinRoom(PhotonGameRoom room, List<MatchmakerTicketRedisModel> allTickets,
            List<int> matchesPlayedSegments, List<int> powerSegments, MatchmakerTicketRedisModel ticket,
            MatchmakingTicketFilteringTypeEnum filteringTypes, int maxRealPlayersStats, decimal mmr10xScoreDelta,
            decimal tutorialBotMatchesCount, List<string> excludedTicketRoomKeys)
        {
            // Rooms are excluded by their full key, so exclusion is per app id, version, region
            // and name.
            if (excludedTicketRoomKeys.Contains(GetRoomKey(room.PhotonAppId, room.PhotonVersion, room.PhotonRegion, room.Name)))
            {
                _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] The room is in excluded list");
                return false;
            }
            
            // A lobby that expires within the next second is already treated as closed.
            if (DateTime.UtcNow.AddSeconds(1) >= room.LobbyExpireTimeUtc)
            {
                _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] Lobby time expired LobbyExpireTimeUtc - {room.LobbyExpireTimeUtc}");
                return false;
            }

            // Only rooms waiting for their first player or for more players accept joins.
            if (room.ServerState != EnumServerState.WaitingForFirstPlayer && room.ServerState != EnumServerState.WaitingForPlayers)
            {
                _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] The room is not in waiting state roomState - {room.ServerState}");
                return false;
            }

            if (room.EventId != ticket.EventId)
            {
                _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] The room is not for the event roomEvent - {room.EventId}");
                return false;
            }

            if (room.PhotonRegion != ticket.Session.PhotonRegion)
            {
                _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] The room is not for the photonRegion roomPhotonRegion - {room.PhotonRegion}");
                return false;
            }

            // Capacity, practice status and the matches-played filter all use this deduplicated
            // active list; the rating and power filters below derive the same list again from
            // allTickets.
            var activeRoomTickets = GetRoomActiveTickets(room, allTickets);
            _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] activeRoomTickets({activeRoomTickets.Count}) - {string.Join(",", activeRoomTickets.Select(x => x.Id))}");
            // Example: with maxRealPlayersStats 4 and four distinct active accounts, the room is
            // full.
            if (activeRoomTickets.Count >= maxRealPlayersStats)
            {
                _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] activeRoomTickets.Count >= maxRealPlayersStats maxRealPlayersStats - {maxRealPlayersStats}");
                return false;
            }

            // A room held by a single new player stays reserved for practice, regardless of the
            // joining ticket.
            if (IsPracticeMatchLobby(activeRoomTickets, tutorialBotMatchesCount))
            {
                _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] The room has practice tutorialBotMatchesCount - {tutorialBotMatchesCount} ticketMatchesPlayed - {ticket.PlayerMatchesPlayed}");
                return false;
            }

            if (filteringTypes.HasFlag(MatchmakingTicketFilteringTypeEnum.MATCHESPLAYED))
            {
                // Uses the first active ticket's matches-played count; an empty room gives 0,
                // which makes GetMinMaxSegment return the full int range so any ticket passes.
                var roomMatchesPlayed = activeRoomTickets.FirstOrDefault()?.PlayerMatchesPlayed ?? 0;
                var (minMatchesPlayed, maxMatchesPlayed) = GetMinMaxSegment(roomMatchesPlayed, matchesPlayedSegments);
                if (ticket.PlayerMatchesPlayed < minMatchesPlayed || ticket.PlayerMatchesPlayed > maxMatchesPlayed)
                {
                    _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] The room has been filtered by matchesPlayed ticketMatchesPlayed - {ticket.PlayerMatchesPlayed} roomMatchesPlayed - {roomMatchesPlayed} minMatchesPlayed - {minMatchesPlayed} maxMatchesPlayed - {maxMatchesPlayed}");
                    return false;
                }
            }

            if (filteringTypes.HasFlag(MatchmakingTicketFilteringTypeEnum.MMR))
            {
                // A rating of 0 means no active tickets, and the check is then skipped.
                var roomRating = GetRoomRating(room, allTickets);
                // Example: room rating 1100, player MMR 1400 and delta 250 give a gap of 300 >
                // 250, so the ticket is rejected; a gap of exactly 250 passes.
                if (roomRating > 0 && Math.Abs(roomRating - ticket.PlayerMmr) > mmr10xScoreDelta)
                {
                    _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] The room has been filtered by MMR roomRating - {roomRating} mmr10xScoreDelta - {mmr10xScoreDelta} playerMMR - {ticket.PlayerMmr}");
                    return false;
                }
            }

            if (filteringTypes.HasFlag(MatchmakingTicketFilteringTypeEnum.POWER))
            {
                // Average power is truncated to int before the segment lookup, so 57.9 looks up as
                // 57.
                var roomPower = GetRoomAveragePower(room, allTickets);
                var (minPower, maxPower) = GetMinMaxSegment((int)roomPower, powerSegments);
                // Power uses a half-open range (max excluded), unlike matches-played, which
                // includes both ends.
                if (ticket.PlayerPower < minPower || ticket.PlayerPower >= maxPower)
                {
                    _logger.LogInformation($"[CanJoinRoom] [{ticket.Id}] [{room.Name}] The room has been filtered by power ticketPower - {ticket.PlayerPower} roomPower - {roomPower} minPower - {minPower} maxPower - {maxPower}");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the segment holding value: the largest boundary at or below it and the smallest
        /// boundary above it, with int.MinValue or int.MaxValue when one side has no boundary.
        /// </summary>
        private (int, int) GetMinMaxSegment(int value, List<int> segments)
        {
            try
            {
                var minSegment = int.MinValue;
                var maxSegment = int.MaxValue;
                // Values of 0 or less skip the search and return the full range, so empty rooms
                // never filter.
                if (value > 0)
                {
                    // Example: segments 0, 10, 50 and value 25 give min 10; value 60 gives min 50
                    // and, with no larger boundary, max int.MaxValue.
                    var minSegments = segments.Where(x => x <= value).ToList();
                    if (minSegments.Count > 0)
                    {
                        minSegment = minSegments.Max();
                    }

                    // For the same example, 50 is the smallest boundary above 25, so the range is
                    // 10 to 50; a value equal to a boundary, such as 10, falls in the segment that
                    // starts there.
                    var maxSegments = segments.Where(x => x > value).ToList();
                    if (maxSegments.Count > 0)
                    {
                        maxSegment = maxSegments.Min();
                    }
                }

                // A null segments list throws inside the search and the catch returns the full
                // range.
                return new(minSegment, maxSegment);
            }
            catch (Exception e)
            {
                _logger.LogError($"[GetMinMaxSegment] Failed to find segment - {value}");
                return new(int.MinValue, int.MaxValue);
            }
        }

        /// <summary>
        /// Deletes all given ticket keys in one call; failures are only logged and nothing is
        /// returned.
        /// </summary>
        public async Task RemoveTicketsFromRedis(List<string> ticketIds)
        {
            try
            {
                var ticketRedisKeys = ticketIds.Select(x => new RedisKey(x)).ToArray();
                await _redisTicketsDatabase.KeyDeleteAsync(ticketRedisKeys);
            }
            catch (Exception e)
            {
                _logger.LogError($"[RemoveTicketsFromRedis] - {e}");
            }
        }

        /// <summary>
        /// True only when no pending state change names any of the given ticket ids; errors return
        /// false, so callers err toward waiting.
        /// </summary>
        public async Task<bool> IsUpdateTicketsQueueEmptyByTickets(List<string> ticketIds)
        {
            try
            {
                var stateChangeQueue = await GetAllTicketStateChangeQueue();
                // A null queue (no entries or a read error inside GetAllTicketStateChangeQueue)
                // counts as empty.
                if (stateChangeQueue != null && stateChangeQueue.Any(x => ticketIds.Contains(x.TicketId)))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.LogError($"[IsUpdateTicketsQueueEmptyByTickets] {e}\nTickets - {string.Join(",", ticketIds)}");
                return false;
            }
        }

        /// <summary>
        /// Applies every pending state change whose ticket is in the given list, then deletes that
        /// queue entry; entries for tickets not in the list are left to expire.
        /// </summary>
        public async Task UpdateTicketsStateByQueue(List<MatchmakerTicketRedisModel> tickets)
        {
            try
            {
                var ticketStateQueue = await GetAllTicketStateChangeQueue();
                if (ticketStateQueue == null || ticketStateQueue.Count == 0)
                {
                    return;
                }

                foreach (var stateQueueValue in ticketStateQueue)
                {
                    // Matching is by exact ticket id; entries for unlisted tickets are logged and
                    // skipped, and their keys stay until the 60-second TTL removes them.
                    var ticket = tickets.FirstOrDefault(x => x.Id == stateQueueValue.TicketId);
                    if (ticket == null)
                    {
                        _logger.LogError("[UpdateTicketsStateByQueue] Failed to find ticket by id from updateStateQueue - " + stateQueueValue.TicketId);
                        continue;
                    }

                    // Set before UpdateTicketState so the saved ticket carries the time it was
                    // marked Used.
                    if (stateQueueValue.NewState == MatchmakerTicketStateEnum.Used)
                    {
                        ticket.UsedTimeUtc = DateTime.UtcNow;
                    }

                    // The result is not checked: a refused change, such as one from a final state,
                    // still has its queue entry deleted below and is not retried.
                    await UpdateTicketState(ticket, stateQueueValue.NewState);

                    var ticketStateChangeKeyToRemove = GetChangeTicketStateQueueKey(stateQueueValue.TicketId,
                        stateQueueValue.NewState);
                    // The key is rebuilt from the entry itself, matching the key written by
                    // RequestTicketStateUpdateQueue.
                    var deleteChangeTicketStateResult =
                        await _redisTicketsDatabase.KeyDeleteAsync(ticketStateChangeKeyToRemove);
                    if (!deleteChangeTicketStateResult)
                    {
                        _logger.LogError($"[UpdateTicketsStateByQueue] Failed to delete ChangeTicketState from redis - {ticketStateChangeKeyToRemove} , {stateQueueValue.TicketId}, state {stateQueueValue.NewState}");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"[UpdateTicketsStateByQueue] Failed to update tickets state - {e}");
            }
        }

        /// <summary>
        /// Loads the beacon rooms from the rooms database and converts them with
        /// FromRedisModelToBeaconRoom; null means no keys or an error.
        /// </summary>
        public async Task<List<PhotonBeaconRoom>> GetAllRegionBeacons()
        {
            try
            {
                // Room keys begin with their app id, so this prefix pattern picks up every key
                // stored under the configured beacon app id.
                var allBeaconsKey = _configuration.GetValue<string>("PhotonBeaconAppId") + "*";

                // ToArray runs the whole key scan before the batch read.
                var beaconRedisKeys = _redisServer.Keys(_redisRoomsDatabaseInt, allBeaconsKey).ToArray();

                var storedBeaconStrings = await _redisRoomsDatabase.StringGetAsync(beaconRedisKeys);

                if (storedBeaconStrings.Length == 0)
                {
                    return null;
                }

                List<PhotonBeaconRoom> beacons = new();

                foreach (var beaconString in storedBeaconStrings)
                {
                    // Empty values are skipped; a value that fails to deserialize ends the call
                    // through the catch, and null conversions are dropped.
                    if (beaconString.HasValue && !string.IsNullOrEmpty(beaconString))
                    {
                        var photonRoomRedisModel = JsonConvert.DeserializeObject<PhotonRoomRedisModel>(beaconString);
                        var beacon = _redisConvertService.FromRedisModelToBeaconRoom(photonRoomRedisModel);
                        if (beacon != null)
                        {
                            beacons.Add(beacon);
                        }
                    }
                }

                return beacons;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllRegionBeacons - " + ex.Message);
                return null;
            }
        }
    }
}
