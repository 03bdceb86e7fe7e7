/*
 * Arena payloads: a leaderboard fetch with member count and related event setups, and a
 * leaderboard reward claim that returns inventory changes and the player's rank. They also cover a
 * premium arena purchase priced by a PriceDto and two reservation responses.
 */
using System;
using System.Collections.Generic;
using Common.Dto.Event;
using Common.Dto.Store;

namespace Common.Dto;
using Common.Dto.Player;

public class GetArenaLeaderboardResponse : BaseResponse
{
    public int MemberCount { get; set; }
    public List<ArenaLeaderboardCloudData> Leaderboard { get; set; }
    public List<GetEventSetupsData> EventSetups { get; set; }
}

public class CollectArenaLeaderboardRewardResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
    public ArenaCloudData ArenaCloudData { get; set; }
    public int Rank { get; set; }
}

public class BuyPremiumArenaRequest
{
    public string EventID { get; set; }
    public PriceDto Price { get; set; }
}

public class BuyPremiumArenaResponse : BaseResponse
{
    public ArenaCloudData Arena { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
/// <summary>
/// Although named like a model, this derives from BaseResponse; it reports when the reservation
/// lapses.
/// </summary>
public class AddItemToReservation : BaseResponse
{
    public DateTime ReserveExpirationTime { get; set; }
}
public class CancelItemReservation : BaseResponse
{
    public bool RemovedFromReservation { get; set; }
}
