/*
 * Beacon room type that adds nothing to PhotonRoomBase; only its type sets it apart.
 */
namespace Common.Dto.Matchmaker;

public class PhotonBeaconRoom : PhotonRoomBase
{
}
