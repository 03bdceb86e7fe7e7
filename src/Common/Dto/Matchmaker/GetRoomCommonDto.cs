/*
 * Inputs for picking a room for an event: standby room preferences per hosting provider, the
 * active room's Photon region, game version, a room comparer and a room selection policy.
 */
using System.Collections.Generic;
using Common.Data.Entities;
using GameContext = Common.Data.Entities.GameContext;
using Common.Matchmaker;

namespace Common.Dto.Matchmaker
{
    public class GetRoomCommonDto
    {
        public string EventId { get; set; }
        public Dictionary<EnumHostingProvider, List<string>> StandbyRoomPreference { get; set; }
        public string ActiveRoomPhotonRegion { get; set; }
        public GameVersion GameVersion { get; set; }
        public PhotonRoomComparer RoomComparer { get; set; }
        
        public GameContext.RoomSelectionPolicy RoomSelectionPolicy { get; set; }
    }
}
