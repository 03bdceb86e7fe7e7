/*
 * NFT stats list result with lowercase error, data and totalRecords properties.
 */
using System.Collections.Generic;

namespace Common.Dto.Player;

public class PlayerNftStatsListResult
{
    public string error { get; set; }
    public List<PlayerNftStats> data { get; set; }
    public int totalRecords { get; set; }
}
