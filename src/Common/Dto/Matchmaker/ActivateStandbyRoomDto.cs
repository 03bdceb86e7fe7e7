/*
 * Inputs for activating a standby room: hosting region, game version and available rooms.
 */
using System.Collections.Generic;
using Common.Data.Entities;

namespace Common.Dto.Matchmaker
{
    public class ActivateStandbyRoomDto
    {
        public string HostingRegion { get; set; }
        public GameVersion GameVersion { get; set; }
        public List<PhotonGameRoom> AvailableRooms { get; set; }
    }
}
