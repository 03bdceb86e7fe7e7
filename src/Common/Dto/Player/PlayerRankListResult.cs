/*
 * Rank list result: error, PlayerInfoDto list and total record count.
 */
using System.Collections.Generic;

namespace Common.Dto.Player;

public class PlayerRankListResult
{
    public string error { get; set; }
    public List<PlayerInfoDto> data { get; set; }
    public int totalRecords { get; set; }
}
