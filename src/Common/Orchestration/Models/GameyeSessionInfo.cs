/*
 * Pairs a session from the API list with a room record.
 */
using Common.Dto.Matchmaker;

namespace Common.Orchestration.Models
{
    public class GameyeSessionInfo
    {
        public ActiveGameyeSession ApiInfo { get; set; }
        public PhotonRoomBase RedisInfo { get; set; }
    }
}
