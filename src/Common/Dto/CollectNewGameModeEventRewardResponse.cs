/*
 * Response to a game mode event reward claim, giving the item deltas as a list along with the
 * updated event record.
 */
using System.Collections.Generic;

namespace Common.Dto;

public class CollectNewGameModeEventRewardResponse : BaseResponse
{
    public List<ItemAmount> InventoryDelta { get; set; }
    public GameModeEventCloudData GameModeEvent { get; set; }
}
