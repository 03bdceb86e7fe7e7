/*
 * Response carrying a list of battle pass daily mission data.
 */
using System.Collections.Generic;

namespace Common.Dto;

public class UpdateDailyMissionDatasResponse : BaseResponse
{
    public List<BattlePassDailyMissionData> DailyMissionDatas { get; set; }
}
