/*
 * Groups the current battle pass with a list of past ones, each extending the cloud battle pass
 * data with an optional From/To window and name.
 */
#nullable enable

using System;
using System.Collections.Generic;

namespace Common.Dto.ControPanel;

public class BattlePassCPData
{
    public List<BattlePassCPCloudData> HistoricBattlePasses { get; set; }
    public BattlePassCPCloudData CurrentBattlePass { get; set; }
    
}

public class BattlePassCPCloudData : BattlePassCloudData
{
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public string? Name { get; set; }
}
