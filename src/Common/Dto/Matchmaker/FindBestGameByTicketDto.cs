/*
 * Two parameter bags for choosing a room for a matchmaking ticket. Both carry the ticket, all
 * tickets, event setups, game version, room selection policy and ticket filtering and ordering
 * types. GetRoomCommonByTicketDto also holds standby room preferences per hosting provider and a
 * PhotonRoomComparer. It is built only through its constructor.
 */
using System.Collections.Generic;
using Common.Data.Entities;
using GameContext = Common.Data.Entities.GameContext;
using Common.Dto.GameData;
using Common.Matchmaker;

namespace Common.Dto.Matchmaker
{
    public class FindBestGameByTicketDto 
    {
        public List<EventCalendar.Setup> EventSetups { get; set; }
        public List<MatchmakerTicketRedisModel> AllTickets { get; set; }
        public MatchmakerTicketRedisModel Ticket { get; set; }
        public GameVersion GameVersion { get; set; }
        public GameContext.RoomSelectionPolicy RoomSelectionPolicy { get; set; }
        public MatchmakingTicketFilteringTypeEnum FilteringType { get; set; }
        public MatchmakingTicketOrderingTypeEnum OrderingType { get; set; }
    }

    public class GetRoomCommonByTicketDto
    {
        public List<EventCalendar.Setup> EventSetups { get; set; }
        public List<MatchmakerTicketRedisModel> AllTickets { get; set; }
        public MatchmakerTicketRedisModel Ticket { get; set; }
        public GameVersion GameVersion { get; set; }

        public Dictionary<EnumHostingProvider, List<string>> StandbyRoomPreference { get; set; }
        public PhotonRoomComparer RoomComparer { get; set; }
        public GameContext.RoomSelectionPolicy RoomSelectionPolicy { get; set; }
        public MatchmakingTicketFilteringTypeEnum FilteringType { get; set; }
        public MatchmakingTicketOrderingTypeEnum OrderingType { get; set; }

        /// <summary>
        /// The arguments run in a different order from the properties, with eventSetups last, so
        /// positional calls must pass it after orderingType. Each argument is stored as given, with
        /// no null checks and no copying of the lists or dictionary.
        /// </summary>
        public GetRoomCommonByTicketDto(List<MatchmakerTicketRedisModel> allTickets,
            MatchmakerTicketRedisModel ticketRedisModel, GameVersion gameVersion,
            Dictionary<EnumHostingProvider, List<string>> standbyRoomPreference, PhotonRoomComparer roomComparer,
            GameContext.RoomSelectionPolicy roomSelectionPolicy, MatchmakingTicketFilteringTypeEnum filteringType,
            MatchmakingTicketOrderingTypeEnum orderingType, List<EventCalendar.Setup> eventSetups)
        {
            AllTickets = allTickets;
            Ticket = ticketRedisModel;
            GameVersion = gameVersion;
            StandbyRoomPreference = standbyRoomPreference;
            RoomComparer = roomComparer;
            RoomSelectionPolicy = roomSelectionPolicy;
            FilteringType = filteringType;
            OrderingType = orderingType;
            EventSetups = eventSetups;
        }
    }
}
