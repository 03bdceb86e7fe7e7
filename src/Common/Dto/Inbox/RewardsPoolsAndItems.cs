/*
 * Two string lists, one of reward pools and one of items; either may be null.
 */
using System.Collections.Generic;

namespace Common.Dto.Inbox;

public class RewardsPoolsAndItems
{
    public List<string> RewardsPools { get; set; }
    public List<string> Items { get; set; }
}
