/*
 * Returns a list of per-account counts with account id and nickname, alongside a separate
 * CountOfAllData total.
 */
#nullable enable

using System.Collections.Generic;

namespace Common.Dto.ControPanel;

public class EvilUserPageStatResponse
{
    public List<EvilUserPagePlayerModel>? DataToShow { get; set; }
    public int CountOfAllData { get; set; }
}

public class EvilUserPagePlayerModel
{
    public int Count { get; set; }
    public string? AccountId { get; set; }
    public string? Nickname { get; set; }
}
