/*
 * Converts matchmaking rooms between the PhotonGameRoom and PhotonBeaconRoom types and
 * PhotonRoomRedisModel, which keeps room-specific fields in a Hashtable of custom properties. The
 * key table fixes each property's name so that writing and reading agree. ToRedisPhotonRoomModel
 * fills the hashtable from a game room. The two readers split stored models: the game-room reader
 * returns null for beacon rooms, and the beacon reader returns null for all other rooms. Each
 * method catches its own exceptions, logs them with the serialized model and returns null instead
 * of throwing.
 */
using System.Collections;
using System.Globalization;
using Common.Abstraction.Services;
using Common.Dto.Matchmaker;
using Common.Matchmaker;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VerkoSdk;

namespace Common.Services;

public class RedisConvertService : IRedisConvertService
{
    private readonly ILogger<RedisConvertService> logger;

    /// <summary>
    /// Most keys equal the property name, but EventId is stored as "GameEventId" and IsBeacon as
    /// "Beacon". Changing any key value stops the readers from finding properties in models stored
    /// under the old key.
    /// </summary>
    private readonly RoomCustomPropertiesKeys roomsCustomPropertiesKeys = new RoomCustomPropertiesKeys
    {
        CreatedUtc = nameof(RoomCustomPropertiesKeys.CreatedUtc),
        EventId = "GameEventId",
        GmBuild = nameof(RoomCustomPropertiesKeys.GmBuild),
        HostProvider = nameof(RoomCustomPropertiesKeys.HostProvider),
        HostRegion = nameof(RoomCustomPropertiesKeys.HostRegion),
        IsBeacon = "Beacon",
        PfBuild = nameof(RoomCustomPropertiesKeys.PfBuild),
        ServerState = nameof(RoomCustomPropertiesKeys.ServerState),
        LobbyExpireTimeUtc = nameof(RoomCustomPropertiesKeys.LobbyExpireTimeUtc),
    };
    
    public RedisConvertService(ILoggerFactory loggerFactory)
    {
        logger = loggerFactory.CreateLogger<RedisConvertService>();
    }

    public PhotonRoomRedisModel ToRedisPhotonRoomModel(PhotonGameRoom photonGameRoom)
    {
        try
        {
            // Dates are written as "MM/dd/yyyy HH:mm:ss" in the invariant culture, which drops
            // fractions of a second, and both readers parse the same format, so the write and read
            // formats must change together. ServerState is stored as the enum value and
            // HostProvider as the enum name. No beacon key is written.
            var customProps = new Hashtable
            {
                { roomsCustomPropertiesKeys.CreatedUtc, photonGameRoom.CreatedUtc.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) },
                { roomsCustomPropertiesKeys.HostRegion, photonGameRoom.HostRegion },
                { roomsCustomPropertiesKeys.EventId, photonGameRoom.EventId },
                { roomsCustomPropertiesKeys.ServerState, photonGameRoom.ServerState },
                { roomsCustomPropertiesKeys.LobbyExpireTimeUtc, photonGameRoom.LobbyExpireTimeUtc.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) },
                { roomsCustomPropertiesKeys.HostProvider, photonGameRoom.HostingProvider.ToString() },
            };

            // Exactly one build key is written: GmBuild when it has text, otherwise PfBuild, even
            // when PfBuild is null.
            if (!string.IsNullOrEmpty(photonGameRoom.GmBuild))
            {
                customProps.Add(roomsCustomPropertiesKeys.GmBuild, photonGameRoom.GmBuild);
            }
            else
            {
                customProps.Add(roomsCustomPropertiesKeys.PfBuild, photonGameRoom.PfBuild);
            }
            
            return new PhotonRoomRedisModel
            {
                Name = photonGameRoom.Name,
                PhotonAppId = photonGameRoom.PhotonAppId,
                PhotonVersion = photonGameRoom.PhotonVersion,
                PhotonRegion = photonGameRoom.PhotonRegion,
                IsOpen = photonGameRoom.IsOpen,
                IsVisible = photonGameRoom.IsVisible,
                PlayerCount = photonGameRoom.PlayerCount,
                MaxPlayerCount = photonGameRoom.MaxPlayerCount,
                CustomProperties = customProps
            };
        }
        catch (Exception e)
        {
            // Any failure while building the model, such as a null room, is logged and reported as
            // null.
            logger.LogError("[ToRedisPhotonRoomModel] " + e.Message + $"\nmodel - {JsonConvert.SerializeObject(photonGameRoom)}");
            return null;
        }
    }

    public PhotonGameRoom FromRedisModelToPhotonRoom(PhotonRoomRedisModel redisModel)
    {
        try
        {
            if (redisModel == null)
            {
                logger.LogWarning($"FromRedisModelToPhotonRoom model to parse is null");
                // A null input is logged as a warning and returned as null without reaching the
                // catch.
                return null;
            }

            // Skip beacon rooms
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.IsBeacon) && (long)redisModel.CustomProperties[roomsCustomPropertiesKeys.IsBeacon] == 1L)
            {
                // A room is skipped only when the stored value is a long equal to 1; 0 or a
                // missing key continue. A value that is not a boxed long throws
                // InvalidCastException, which the catch turns into null.
                return null;
            }
            
            var photonRoom = new PhotonGameRoom
            {
                Name = redisModel.Name,
                PhotonAppId = redisModel.PhotonAppId,
                PhotonVersion = redisModel.PhotonVersion,
                PhotonRegion = redisModel.PhotonRegion,
                IsOpen = redisModel.IsOpen,
                IsVisible = redisModel.IsVisible,
                PlayerCount = redisModel.PlayerCount,
                MaxPlayerCount = redisModel.MaxPlayerCount,
            };

            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.ServerState))
            {
                // The unboxing cast needs a boxed long; an int or string stored here throws
                // InvalidCastException and the catch drops the room. The int cast then selects the
                // EnumServerState member with that number.
                photonRoom.ServerState = (EnumServerState)(int)((long)redisModel.CustomProperties[roomsCustomPropertiesKeys.ServerState]);
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.EventId))
            {
                photonRoom.EventId = (string) redisModel.CustomProperties[roomsCustomPropertiesKeys.EventId];
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.HostProvider))
            {
                var hostingProvider = (string)redisModel.CustomProperties[roomsCustomPropertiesKeys.HostProvider];
                // The provider name is parsed by EnumHostingProviderToEnum; an unrecognised name
                // discards the whole room rather than leaving the provider at its default.
                var enumHostingProvider = CommonEnums.EnumHostingProviderToEnum(hostingProvider);

                if (enumHostingProvider.IsError)
                {
                    logger.LogError("Failed to parse EnumHostingProvider, model - " + hostingProvider);
                    return null;
                }
                
                photonRoom.HostingProvider = enumHostingProvider.Data;
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.HostRegion))
            {
                photonRoom.HostRegion = (string) redisModel.CustomProperties[roomsCustomPropertiesKeys.HostRegion];
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.CreatedUtc))
            {
                // Must match the write format exactly, or ParseExact throws FormatException and
                // the room is returned as null.
                photonRoom.CreatedUtc = DateTime.ParseExact((string) redisModel.CustomProperties[roomsCustomPropertiesKeys.CreatedUtc], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            
            // Both build keys are read when present; a model written by ToRedisPhotonRoomModel
            // carries only one of them, so the other stays unset.
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.GmBuild))
            {
                photonRoom.GmBuild = (string) redisModel.CustomProperties[roomsCustomPropertiesKeys.GmBuild];
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.PfBuild))
            {
                photonRoom.PfBuild = (string) redisModel.CustomProperties[roomsCustomPropertiesKeys.PfBuild];
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.LobbyExpireTimeUtc))
            {
                photonRoom.LobbyExpireTimeUtc = DateTime.ParseExact((string) redisModel.CustomProperties[roomsCustomPropertiesKeys.LobbyExpireTimeUtc], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }

            // Any property whose key is absent keeps its PhotonGameRoom default.
            return photonRoom;
        }
        catch (Exception e)
        {
            logger.LogError($"FromRedisModelToPhotonRoom model - {JsonConvert.SerializeObject(redisModel)} cannot parse - {e.Message}");
            return null;
        }
    }

    public PhotonBeaconRoom FromRedisModelToBeaconRoom(PhotonRoomRedisModel redisModel)
    {
        try
        {
            // Skip non-beacon rooms
            if (redisModel == null  || !redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.IsBeacon) || (long)redisModel.CustomProperties[roomsCustomPropertiesKeys.IsBeacon] == 0L)
            {
                // Null input, a missing beacon key and a value of 0 all return null without
                // logging; any other long, not only 1, counts as a beacon here.
                return null;
            }

            // Player counts, the open and visible flags, EventId and lobby expiry are not copied
            // for beacon rooms.
            var beaconRoom = new PhotonBeaconRoom()
            {
                Name = redisModel.Name,
                PhotonAppId = redisModel.PhotonAppId,
                PhotonVersion = redisModel.PhotonVersion,
                PhotonRegion = redisModel.PhotonRegion,
            };

            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.ServerState))
            {
                // Needs a boxed long here as well, as in the game-room reader.
                beaconRoom.ServerState = (EnumServerState)(int)(long)redisModel.CustomProperties[roomsCustomPropertiesKeys.ServerState];
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.HostProvider))
            {
                var hostingProvider = (string)redisModel.CustomProperties[roomsCustomPropertiesKeys.HostProvider];
                var enumHostingProvider = CommonEnums.EnumHostingProviderToEnum(hostingProvider);

                if (enumHostingProvider.IsError)
                {
                    logger.LogError("Failed to parse EnumHostingProvider, model - " + hostingProvider);
                    // An unrecognised provider name drops the beacon room, as in
                    // FromRedisModelToPhotonRoom.
                    return null;
                }

                beaconRoom.HostingProvider = enumHostingProvider.Data;
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.HostRegion))
            {
                beaconRoom.HostRegion = (string) redisModel.CustomProperties[roomsCustomPropertiesKeys.HostRegion];
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.CreatedUtc))
            {
                beaconRoom.CreatedUtc = DateTime.ParseExact((string) redisModel.CustomProperties[roomsCustomPropertiesKeys.CreatedUtc], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.GmBuild))
            {
                beaconRoom.GmBuild = (string) redisModel.CustomProperties[roomsCustomPropertiesKeys.GmBuild];
            }
            
            if (redisModel.CustomProperties.ContainsKey(roomsCustomPropertiesKeys.PfBuild))
            {
                beaconRoom.PfBuild = (string) redisModel.CustomProperties[roomsCustomPropertiesKeys.PfBuild];
            }

            return beaconRoom;
        }
        catch (Exception e)
        {
            // Cast or parse failures end up here, are logged with the serialized model and return
            // null.
            logger.LogError($"FromRedisModelToBeaconRoom model - {JsonConvert.SerializeObject(redisModel)} cannot parse - {e.Message}");
            return null;
        }
    }
}
