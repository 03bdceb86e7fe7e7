/*
 * Request carrying only the event id of the battle pass whose extra reward is collected.
 */
using Common.Dto.Store;

namespace Common.Dto;

public class CollectBattlePassExtraRewardRequest
{
    public string EventID { get; set; }
}
